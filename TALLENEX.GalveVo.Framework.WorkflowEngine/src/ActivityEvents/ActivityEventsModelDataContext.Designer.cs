using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;



#pragma warning disable 1591

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="GalveVo")]
    public partial class ActivityEventsModelDataContext : System.Data.Linq.DataContext
    {
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		partial void OnCreated();

		public ActivityEventsModelDataContext() : 
				base(global::TALLENEX.GalveVo.Framework.WorkflowEngine.Properties.Settings.Default.GalveVoConnectionString, mappingSource)
		{
			OnCreated();
		}

		public ActivityEventsModelDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		public ActivityEventsModelDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		public ActivityEventsModelDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		public ActivityEventsModelDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}

		public System.Data.Linq.Table<m_activity_event_task> m_activity_event_tasks
		{
			get
			{
				return this.GetTable<m_activity_event_task>();
			}
		}
		
		public System.Data.Linq.Table<m_activity> m_activities
		{
			get
			{
				return this.GetTable<m_activity>();
			}
		}
		
		public System.Data.Linq.Table<m_activity_event> m_activity_events
		{
			get
			{
				return this.GetTable<m_activity_event>();
			}
		}
		
		public System.Data.Linq.Table<m_event_type> m_event_types
		{
			get
			{
				return this.GetTable<m_event_type>();
			}
		}
		
		public System.Data.Linq.Table<m_task_parameter> m_task_parameters
		{
			get
			{
				return this.GetTable<m_task_parameter>();
			}
		}
		
		public System.Data.Linq.Table<m_parameter_type> m_parameter_types
		{
			get
			{
				return this.GetTable<m_parameter_type>();
			}
		}
		
		public System.Data.Linq.Table<m_data_type> m_data_types
		{
			get
			{
				return this.GetTable<m_data_type>();
			}
		}
		
		public System.Data.Linq.Table<m_task_type> m_task_types
		{
			get
			{
				return this.GetTable<m_task_type>();
			}
		}
		
		public System.Data.Linq.Table<m_task> m_tasks
		{
			get
			{
				return this.GetTable<m_task>();
			}
		}
    }
}
#pragma warning restore 1591
