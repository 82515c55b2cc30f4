/*
 * Maps rows of the adm.task table to a LINQ to SQL entity and reports every edit through property
 * notifications, so a change-tracking context can see them. Each scalar setter acts only when the
 * new value differs: it raises PropertyChanging, writes the field, then raises PropertyChanged.
 * The two child collections are EntitySets whose attach and detach callbacks set or clear each
 * child's m_task back-reference. The m_task_type reference keeps task_type_id and the parent
 * type's m_tasks collection in step.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
	[Table(Name="adm.task")]
	public class m_task : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is reused for every PropertyChanging
		/// event, so listeners are never told which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _task_id;
		
		private string _task_name;
		
		private int _task_type_id;
		
		private bool _asynchronous;
		
		private string _command;
		
		private long _repository_id;
		
		private EntitySet<m_activity_event_task> _m_activity_event_tasks;
		
		private EntitySet<m_task_parameter> _m_task_parameters;
		
		private EntityRef<m_task_type> _m_task_type;
		
		public m_task()
		{
			// The callbacks passed here run when items are added to or removed from the set, so a
			// child's m_task link follows its membership.
			this._m_activity_event_tasks = new EntitySet<m_activity_event_task>(new Action<m_activity_event_task>(this.attach_m_activity_event_tasks), new Action<m_activity_event_task>(this.detach_m_activity_event_tasks));
			this._m_task_parameters = new EntitySet<m_task_parameter>(new Action<m_task_parameter>(this.attach_m_task_parameters), new Action<m_task_parameter>(this.detach_m_task_parameters));
			this._m_task_type = default(EntityRef<m_task_type>);
		}
		
		/// <summary>
		/// The database generates this identity key, and AutoSync.OnInsert copies the generated
		/// value back into the field after an insert.
		/// </summary>
		[Column(Storage="_task_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int task_id
		{
			get
			{
				return this._task_id;
			}
			set
			{
				if ((this._task_id != value))
				{
					this.SendPropertyChanging();
					this._task_id = value;
					this.SendPropertyChanged("task_id");
				}
			}
		}
		
		[Column(Storage="_task_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string task_name
		{
			get
			{
				return this._task_name;
			}
			set
			{
				if ((this._task_name != value))
				{
					this.SendPropertyChanging();
					this._task_name = value;
					this.SendPropertyChanged("task_name");
				}
			}
		}
		
		[Column(Storage="_task_type_id", DbType="Int NOT NULL")]
		public int task_type_id
		{
			get
			{
				return this._task_type_id;
			}
			set
			{
				if ((this._task_type_id != value))
				{
					// Once the m_task_type reference has been loaded or assigned, changing the key
					// directly would make it disagree with that entity, so the setter throws and
					// the change must go through m_task_type.
					if (this._m_task_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._task_type_id = value;
					this.SendPropertyChanged("task_type_id");
				}
			}
		}
		
		[Column(Storage="_asynchronous", DbType="Bit NOT NULL")]
		public bool asynchronous
		{
			get
			{
				return this._asynchronous;
			}
			set
			{
				if ((this._asynchronous != value))
				{
					this.SendPropertyChanging();
					this._asynchronous = value;
					this.SendPropertyChanged("asynchronous");
				}
			}
		}
		
		[Column(Storage="_command", DbType="NVarChar(MAX) NOT NULL", CanBeNull=false)]
		public string command
		{
			get
			{
				return this._command;
			}
			set
			{
				if ((this._command != value))
				{
					this.SendPropertyChanging();
					this._command = value;
					this.SendPropertyChanged("command");
				}
			}
		}
		
		[Column(Storage="_repository_id", DbType="BigInt NOT NULL")]
		public long repository_id
		{
			get
			{
				return this._repository_id;
			}
			set
			{
				if ((this._repository_id != value))
				{
					this.SendPropertyChanging();
					this._repository_id = value;
					this.SendPropertyChanged("repository_id");
				}
			}
		}
		
		[Association(Name="m_task_m_activity_event_task", Storage="_m_activity_event_tasks", ThisKey="task_id", OtherKey="task_id")]
		public EntitySet<m_activity_event_task> m_activity_event_tasks
		{
			get
			{
				return this._m_activity_event_tasks;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than swapping in a new
				// set object, so the attach and detach callbacks stay wired.
				this._m_activity_event_tasks.Assign(value);
			}
		}
		
		[Association(Name="m_task_m_task_parameter", Storage="_m_task_parameters", ThisKey="task_id", OtherKey="task_id")]
		public EntitySet<m_task_parameter> m_task_parameters
		{
			get
			{
				return this._m_task_parameters;
			}
			set
			{
				this._m_task_parameters.Assign(value);
			}
		}
		
		[Association(Name="m_task_type_m_task", Storage="_m_task_type", ThisKey="task_type_id", OtherKey="task_type_id", IsForeignKey=true)]
		public m_task_type m_task_type
		{
			get
			{
				return this._m_task_type.Entity;
			}
			set
			{
				m_task_type previousValue = this._m_task_type.Entity;
				// The setter also proceeds when the reference was never loaded or assigned, even
				// if value equals the current entity, such as null on a new object, so that
				// assignment is recorded.
				if (((previousValue != value) 
							|| (this._m_task_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old parent drops this task from its m_tasks before the new parent adds
					// it, so the task is never left in the old type's collection.
					if ((previousValue != null))
					{
						this._m_task_type.Entity = null;
						previousValue.m_tasks.Remove(this);
					}
					this._m_task_type.Entity = value;
					if ((value != null))
					{
						value.m_tasks.Add(this);
						// The key is copied from the new parent, so assigning a type whose
						// task_type_id is 3 sets the field to 3; assigning null resets it to 0.
						// The field is written directly, so no task_type_id change events fire.
						this._task_type_id = value.task_type_id;
					}
					else
					{
						this._task_type_id = default(int);
					}
					this.SendPropertyChanged("m_task_type");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before each change so that a tracking DataContext can copy the original values
		/// before they are overwritten.
		/// </summary>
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
		
		private void attach_m_activity_event_tasks(m_activity_event_task entity)
		{
			// Announcing the change first lets tracking record this task before the child is
			// linked to it.
			this.SendPropertyChanging();
			entity.m_task = this;
		}
		
		private void detach_m_activity_event_tasks(m_activity_event_task entity)
		{
			this.SendPropertyChanging();
			entity.m_task = null;
		}
		
		private void attach_m_task_parameters(m_task_parameter entity)
		{
			this.SendPropertyChanging();
			entity.m_task = this;
		}
		
		private void detach_m_task_parameters(m_task_parameter entity)
		{
			// Clearing the back-reference unlinks the removed parameter from this task.
			this.SendPropertyChanging();
			entity.m_task = null;
		}
	}
}
