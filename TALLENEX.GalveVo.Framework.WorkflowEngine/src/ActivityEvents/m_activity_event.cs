/*
 * Maps rows of adm.activity_event, each linking one activity to one event type and owning the
 * tasks attached to that pair. Foreign-key ids and the matching object references are kept
 * consistent: setting m_activity or m_event_type rewrites activity_id or event_type_id and moves
 * this object between the parents' m_activity_events sets. Setting an id directly is refused once
 * its reference has been loaded or assigned. Change notifications follow the same
 * changing-then-changed pattern as the other mapped classes.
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
	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.activity_event")]
	public class m_activity_event : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _activity_event_id;
		
		private int _activity_id;
		
		private int _event_type_id;
		
		private EntitySet<m_activity_event_task> _activity_event_tasks;
		
		private EntityRef<m_activity> _activity;
		
		private EntityRef<m_event_type> _event_type;

		public m_activity_event()
		{
			// Task rows added to or removed from this set have their m_activity_event reference
			// pointed at this object or cleared, which also sets their activity_event_id.
			this._activity_event_tasks = new EntitySet<m_activity_event_task>(new Action<m_activity_event_task>(this.attach_activity_event_tasks), new Action<m_activity_event_task>(this.detach_activity_event_tasks));
            this._activity = default(EntityRef<m_activity>);
            this._event_type = default(EntityRef<m_event_type>);
		}
		
		/// <summary>
		/// The value comes from the IDENTITY column and is copied back after insert, so it is 0
		/// until then; tasks attached before insert copy that 0 into their own activity_event_id.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_activity_event_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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
					this.SendPropertyChanging();
					this._activity_event_id = value;
					this.SendPropertyChanged("activity_event_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_activity_id", DbType="Int NOT NULL")]
		public int activity_id
		{
			get
			{
				return this._activity_id;
			}
			set
			{
				if ((this._activity_id != value))
				{
                    // Once the m_activity reference is loaded or assigned, the id can only change
                    // through that reference, so the id and the reference cannot disagree. Setting
                    // the same value still passes because the equality check above runs first.
                    if (this._activity.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
					this.SendPropertyChanging();
					this._activity_id = value;
					this.SendPropertyChanged("activity_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_event_type_id", DbType="Int NOT NULL")]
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
                    // Same rule as activity_id, tied to the m_event_type reference.
                    if (this._event_type.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
					this.SendPropertyChanging();
					this._event_type_id = value;
					this.SendPropertyChanged("event_type_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_activity_event_m_activity_event_task", Storage="_activity_event_tasks", ThisKey="activity_event_id", OtherKey="activity_event_id")]
		public EntitySet<m_activity_event_task> m_activity_event_tasks
		{
			get
			{
				return this._activity_event_tasks;
			}
			set
			{
				this._activity_event_tasks.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_activity_m_activity_event", Storage="_activity", ThisKey="activity_id", OtherKey="activity_id", IsForeignKey=true)]
		public m_activity m_activity
		{
			get
			{
				return this._activity.Entity;
			}
			set
			{
				m_activity previousValue = this._activity.Entity;
				// The setter also runs when the reference was never loaded or assigned, so
				// assigning null to a fresh object still marks the reference assigned and zeroes
				// activity_id.
				if (((previousValue != value) 
							|| (this._activity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove so the detach callback, which
						// sets this property to null again, finds no change left to make.
						this._activity.Entity = null;
						previousValue.m_activity_events.Remove(this);
					}
					// The reference is stored before Add for the same reason: the parent's attach
					// callback assigns this parent again, and the equality check above ends the
					// round trip.
					this._activity.Entity = value;
					if ((value != null))
					{
						value.m_activity_events.Add(this);
						// For example, assigning an activity whose activity_id is 7 sets
						// _activity_id to 7, and assigning null sets it to 0. The field is written
						// directly, so the activity_id setter's throw is bypassed.
						this._activity_id = value.activity_id;
					}
					else
					{
						this._activity_id = default(int);
					}
					this.SendPropertyChanged("m_activity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_event_type_m_activity_event", Storage="_event_type", ThisKey="event_type_id", OtherKey="event_type_id", IsForeignKey=true)]
		public m_event_type m_event_type
		{
			get
			{
				return this._event_type.Entity;
			}
			set
			{
				m_event_type previousValue = this._event_type.Entity;
				// Same steps as m_activity: clear the old reference before removing, store the new
				// one before adding, then copy event_type_id or reset it to 0.
				if (((previousValue != value) 
							|| (this._event_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._event_type.Entity = null;
						previousValue.m_activity_events.Remove(this);
					}
					this._event_type.Entity = value;
					if ((value != null))
					{
						value.m_activity_events.Add(this);
						this._event_type_id = value.event_type_id;
					}
					else
					{
						this._event_type_id = default(int);
					}
					this.SendPropertyChanged("m_event_type");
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
		
		private void attach_activity_event_tasks(m_activity_event_task entity)
		{
			this.SendPropertyChanging();
			entity.m_activity_event = this;
		}
		
		private void detach_activity_event_tasks(m_activity_event_task entity)
		{
			this.SendPropertyChanging();
			entity.m_activity_event = null;
		}
	}
}
