/*
 * Maps one row of the mdm.[_entity] table for LINQ to SQL and reports every effective change
 * through PropertyChanging before the write and PropertyChanged after it. Its entity_name column
 * is the foreign key of two associations, to a visualization_column and to a visualization.
 * Assigning either reference copies that parent's entity_name into the key and moves this row
 * between the parents' _entities sets. Because both associations share the one key field,
 * assigning one replaces the value the other was matched on.
 */
#pragma warning disable 1591

namespace TALLENEX.GalveVo.Framework.Visualization3D
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_entity]")]
	public class _entity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args object is passed for every property, so PropertyChanging listeners learn
		/// that something is changing but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _entity_id;
		
		private string _entity_name;
		
		private System.Nullable<long> _entity_class_id;
		
		private long _schema_id;
		
		private string _entity_label;
		
		private bool _enabled;
		
		private EntityRef<visualization_column> _visualization_column;
		
		private EntityRef<visualization> _visualization;
		
    /// <summary>
    /// Both references start neither loaded nor assigned, which is the state the entity_name guard
    /// and the association setters test.
    /// </summary>
    public _entity()
    {
			this._visualization_column = default(EntityRef<visualization_column>);
			this._visualization = default(EntityRef<visualization>);
    }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long entity_id
		{
			get
			{
				return this._entity_id;
			}
			set
			{
				// Equal values return early, so no event fires and the row is not reported as
				// changed.
				if ((this._entity_id != value))
				{
					this.SendPropertyChanging();
					this._entity_id = value;
					this.SendPropertyChanged("entity_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_name", DbType="VarChar(256) NOT NULL", CanBeNull=false)]
		public string entity_name
		{
			get
			{
				return this._entity_name;
			}
			set
			{
				if ((this._entity_name != value))
				{
					// Once the visualization_column or visualization reference is loaded or assigned,
					// the key can only change through that association.
					if ((this._visualization_column.HasLoadedOrAssignedValue || this._visualization.HasLoadedOrAssignedValue))
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._entity_name = value;
					this.SendPropertyChanged("entity_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_class_id", DbType="BigInt")]
		public System.Nullable<long> entity_class_id
		{
			get
			{
				return this._entity_class_id;
			}
			set
			{
				// Nullable comparison: null against null counts as equal, and null against any
				// number counts as different.
				if ((this._entity_class_id != value))
				{
					this.SendPropertyChanging();
					this._entity_class_id = value;
					this.SendPropertyChanged("entity_class_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_id", DbType="BigInt NOT NULL")]
		public long schema_id
		{
			get
			{
				return this._schema_id;
			}
			set
			{
				if ((this._schema_id != value))
				{
					this.SendPropertyChanging();
					this._schema_id = value;
					this.SendPropertyChanged("schema_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_label", DbType="VarChar(256)")]
		public string entity_label
		{
			get
			{
				return this._entity_label;
			}
			set
			{
				if ((this._entity_label != value))
				{
					this.SendPropertyChanging();
					this._entity_label = value;
					this.SendPropertyChanged("entity_label");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_enabled", DbType="Bit NOT NULL")]
		public bool enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				if ((this._enabled != value))
				{
					this.SendPropertyChanging();
					this._enabled = value;
					this.SendPropertyChanged("enabled");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="visualization_column__entity", Storage="_visualization_column", ThisKey="entity_name", OtherKey="entity_name", IsForeignKey=true)]
		public visualization_column visualization_column
		{
			get
			{
				return this._visualization_column.Entity;
			}
			set
			{
				visualization_column previousValue = this._visualization_column.Entity;
				// The second test lets the first assignment through even when it matches the
				// current value, which marks the reference as assigned; after that, assigning the
				// same parent again does nothing.
				if (((previousValue != value) 
							|| (this._visualization_column.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._visualization_column.Entity = null;
						previousValue._entities.Remove(this);
					}
					// Set before Add for the same reason: the attach callback reassigns this
					// property, finds the same parent already in place and stops.
					this._visualization_column.Entity = value;
					if ((value != null))
					{
						value._entities.Add(this);
						// Written to the field directly, so the entity_name guard does not throw
						// and no entity_name event is raised.
						this._entity_name = value.entity_name;
					}
					else
					{
						// Clearing the reference leaves the key null; for example, a row taken off
						// column "X" has entity_name null until another parent is assigned.
						this._entity_name = default(string);
					}
					this.SendPropertyChanged("visualization_column");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="visualization__entity", Storage="_visualization", ThisKey="entity_name", OtherKey="entity_name", IsForeignKey=true)]
		public visualization visualization
		{
			get
			{
				return this._visualization.Entity;
			}
			set
			{
				visualization previousValue = this._visualization.Entity;
				// Same order as the visualization_column setter: clear, remove, assign, add, then
				// copy the parent's entity_name into the shared key.
				if (((previousValue != value) 
							|| (this._visualization.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._visualization.Entity = null;
						previousValue._entities.Remove(this);
					}
					this._visualization.Entity = value;
					if ((value != null))
					{
						value._entities.Add(this);
						this._entity_name = value.entity_name;
					}
					else
					{
						this._entity_name = default(string);
					}
					this.SendPropertyChanged("visualization");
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
#pragma warning restore 1591
