/*
 * Maps rows of adm.event_type, a named kind of event, and holds the activity events of that kind.
 * Adding or removing an m_activity_event in m_activity_events points its m_event_type at this
 * object or clears it, which also sets or zeroes its event_type_id. Setters raise change
 * notifications only when the value actually differs.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.event_type")]
	public class m_event_type : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _event_type_id;
		
		private string _event_type_name;
		
		private EntitySet<m_activity_event> _activity_events;

		public m_event_type()
		{
			this._activity_events = new EntitySet<m_activity_event>(new Action<m_activity_event>(this.attach_activity_events), new Action<m_activity_event>(this.detach_activity_events));
		}
		
		/// <summary>
		/// The database generates this value, and AutoSync.OnInsert copies it back after insert, so
		/// activity events attached before then copy 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_event_type_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int event_type_id
		{
			get
			{
				return this._event_type_id;
			}
			set
			{
				if ((this._event_type_id != value))
				{
					this.SendPropertyChanging();
					this._event_type_id = value;
					this.SendPropertyChanged("event_type_id");
				}
			}
		}
		
		/// <summary>
		/// The column is NVarChar(256) and NOT NULL, but the setter itself makes no length or null
		/// check.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_event_type_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string event_type_name
		{
			get
			{
				return this._event_type_name;
			}
			set
			{
				if ((this._event_type_name != value))
				{
					this.SendPropertyChanging();
					this._event_type_name = value;
					this.SendPropertyChanged("event_type_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_event_type_m_activity_event", Storage="_activity_events", ThisKey="event_type_id", OtherKey="event_type_id")]
		public EntitySet<m_activity_event> m_activity_events
		{
			get
			{
				return this._activity_events;
			}
			set
			{
				this._activity_events.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// The EntitySet calls this when an item is added; raising PropertyChanging first lets
		/// change tracking see this side change before the child's setter runs.
		/// </summary>
		private void attach_activity_events(m_activity_event entity)
		{
			this.SendPropertyChanging();
			entity.m_event_type = this;
		}
		
		private void detach_activity_events(m_activity_event entity)
		{
			this.SendPropertyChanging();
			entity.m_event_type = null;
		}
	}
}
