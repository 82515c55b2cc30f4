/*
 * Maps rows of adm.activity_event_task, placing one task at the position given by task_order
 * within one activity event. It is the child side of two links: m_activity_event and m_task each
 * hold a parent reference and keep activity_event_id or task_id equal to that parent's key.
 * Reassigning either reference moves this row out of the old parent's m_activity_event_tasks set
 * and into the new one's. Change notifications follow the changing-then-changed pattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.activity_event_task")]
	public class m_activity_event_task : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by every instance, so PropertyChanging always carries an empty property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _event_task_id;
		
		private int _activity_event_id;
		
		private int _task_id;
		
		private int _task_order;
		
		private EntityRef<m_activity_event> _activity_event;
		
		private EntityRef<m_task> _m_task;

		public m_activity_event_task()
		{
            // Both references start unloaded, so the first assignment to either property runs its
            // full setter even when the value is null.
            this._activity_event = default(EntityRef<m_activity_event>);
            this._m_task = default(EntityRef<m_task>);
		}
		
		/// <summary>
		/// The database generates this value, and AutoSync.OnInsert copies it back after insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_event_task_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int event_task_id
		{
			get
			{
				return this._event_task_id;
			}
			set
			{
				if ((this._event_task_id != value))
				{
					this.SendPropertyChanging();
					this._event_task_id = value;
					this.SendPropertyChanged("event_task_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_activity_event_id", DbType="Int NOT NULL")]
		public int activity_event_id
		{
			get
			{
				return this._activity_event_id;
			}
			set
			{
				if ((this._activity_event_id != value))
				{
                    // Direct id changes are refused once m_activity_event is loaded or assigned;
                    // change the reference instead so that both stay in step.
                    if (this._activity_event.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
					this.SendPropertyChanging();
					this._activity_event_id = value;
					this.SendPropertyChanged("activity_event_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_task_id", DbType="Int NOT NULL")]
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
                    // Same rule for task_id against the m_task reference.
                    if (this._m_task.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
					this.SendPropertyChanging();
					this._task_id = value;
					this.SendPropertyChanged("task_id");
				}
			}
		}
		
		/// <summary>
		/// No checks are made here, so this class accepts duplicate, gapped or negative orders.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_task_order", DbType="Int NOT NULL")]
		public int task_order
		{
			get
			{
				return this._task_order;
			}
			set
			{
				if ((this._task_order != value))
				{
					this.SendPropertyChanging();
					this._task_order = value;
					this.SendPropertyChanged("task_order");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_activity_event_m_activity_event_task", Storage="_activity_event", ThisKey="activity_event_id", OtherKey="activity_event_id", IsForeignKey=true)]
		public m_activity_event m_activity_event
		{
			get
			{
				return this._activity_event.Entity;
			}
			set
			{
				m_activity_event previousValue = this._activity_event.Entity;
				if (((previousValue != value) 
							|| (this._activity_event.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove and set before Add, so the
						// parent's detach and attach callbacks, which assign this property again,
						// meet the equality check and return.
						this._activity_event.Entity = null;
						previousValue.m_activity_event_tasks.Remove(this);
					}
					this._activity_event.Entity = value;
					if ((value != null))
					{
						value.m_activity_event_tasks.Add(this);
						// The parent's key is copied as it is now; for an unsaved parent whose
						// IDENTITY value has not yet been generated, this is 0.
						this._activity_event_id = value.activity_event_id;
					}
					else
					{
						this._activity_event_id = default(int);
					}
					this.SendPropertyChanged("m_activity_event");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_task_m_activity_event_task", Storage="_m_task", ThisKey="task_id", OtherKey="task_id", IsForeignKey=true)]
		public m_task m_task
		{
			get
			{
				return this._m_task.Entity;
			}
			set
			{
				m_task previousValue = this._m_task.Entity;
				// Mirrors m_activity_event: detach from the old task's set, then attach to the new
				// one and copy task_id, or reset task_id to 0 for null.
				if (((previousValue != value) 
							|| (this._m_task.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._m_task.Entity = null;
						previousValue.m_activity_event_tasks.Remove(this);
					}
					this._m_task.Entity = value;
					if ((value != null))
					{
						value.m_activity_event_tasks.Add(this);
						this._task_id = value.task_id;
					}
					else
					{
						this._task_id = default(int);
					}
					this.SendPropertyChanged("m_task");
				}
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
	}
}
