/*
 * Maps rows of the adm.activities table for LINQ to SQL and raises change notifications so a
 * DataContext can track edits. Each setter raises PropertyChanging before storing a differing
 * value and PropertyChanged after it, and does nothing when the value is equal. The
 * m_activity_events collection stays in step with each child's m_activity reference through the
 * attach and detach callbacks wired in the constructor.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.activities")]
	public class m_activity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name, so every PropertyChanging raised by
		/// this class names no particular property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        private int _activity_id;
		
		private string _activity_name;
		
		private System.Nullable<int> _activity_order;
		
		private EntitySet<m_activity_event> _activity_events;

		public m_activity()
		{
			// The callbacks run when a child is added to or removed from the set; they point the
			// child's m_activity back at this object or clear it, which also rewrites the child's
			// activity_id.
			this._activity_events = new EntitySet<m_activity_event>(new Action<m_activity_event>(this.attach_activity_events), new Action<m_activity_event>(this.detach_activity_events));
		}
		
		/// <summary>
		/// Unlike the keys of the other mapped tables here, this primary key is not marked as
		/// database-generated, so callers must set it before the row is inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_activity_id", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
					this.SendPropertyChanging();
					this._activity_id = value;
					this.SendPropertyChanged("activity_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_activity_name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string activity_name
		{
			get
			{
				return this._activity_name;
			}
			set
			{
				if ((this._activity_name != value))
				{
					this.SendPropertyChanging();
					this._activity_name = value;
					this.SendPropertyChanged("activity_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_activity_order", DbType="Int")]
		public System.Nullable<int> activity_order
		{
			get
			{
				return this._activity_order;
			}
			set
			{
				if ((this._activity_order != value))
				{
					this.SendPropertyChanging();
					this._activity_order = value;
					this.SendPropertyChanged("activity_order");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_activity_m_activity_event", Storage="_activity_events", ThisKey="activity_id", OtherKey="activity_id")]
		public EntitySet<m_activity_event> m_activity_events
		{
			get
			{
				return this._activity_events;
			}
			set
			{
				// Assign replaces the set's contents while keeping the same EntitySet object, so
				// the callbacks wired in the constructor stay in place.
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
		
		private void attach_activity_events(m_activity_event entity)
		{
			this.SendPropertyChanging();
			entity.m_activity = this;
		}
		
		private void detach_activity_events(m_activity_event entity)
		{
			this.SendPropertyChanging();
			entity.m_activity = null;
		}
	}
}
