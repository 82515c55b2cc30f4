/*
 * Maps one row of adm.visualization_column for LINQ to SQL: a column definition that belongs to
 * one visualization, with an identity key, entity and attribute names, ordering, data type and
 * format. It is the parent side of two one-to-many associations: visualization_values, matched on
 * visualization_column_id, and _entities, matched on entity_name. It is also the child side of
 * visualization, matched on visualization_id. The constructor builds the parent-side sets with
 * attach and detach callbacks that set or clear each child's back-reference, so changes made from
 * either end keep both ends in step.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.visualization_column")]
	public class visualization_column : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args object serves every property, so PropertyChanging listeners are not told
		/// which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _visualization_column_id;
		
		private int _visualization_id;
		
		private string _entity_name;
		
		private string _attribute_name;
		
		private string _attribute_group;
		
		private int _column_order;
		
		private System.Nullable<int> _column_sort;
		
		private int _column_data_type;
		
		private string _column_data_format;
		
		private System.Nullable<bool> _column_search;
		
		private EntitySet<visualization_value> _visualization_values;
		
		private EntitySet<_entity> __entities;
		
		private EntityRef<visualization> _visualization;
		
    /// <summary>
    /// The sets must be built here with their callbacks, because Add and Remove update the children
    /// only through these delegates.
    /// </summary>
    public visualization_column()
    {
			this._visualization_values = new EntitySet<visualization_value>(new Action<visualization_value>(this.attach_visualization_values), new Action<visualization_value>(this.detach_visualization_values));
			this.__entities = new EntitySet<_entity>(new Action<_entity>(this.attach__entities), new Action<_entity>(this.detach__entities));
			this._visualization = default(EntityRef<visualization>);
    }
		
		/// <summary>
		/// The database generates this value, and AutoSync.OnInsert makes LINQ to SQL read it back
		/// after an insert, so a new object holds 0 until it is submitted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_visualization_column_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int visualization_column_id
		{
			get
			{
				return this._visualization_column_id;
			}
			set
			{
				if ((this._visualization_column_id != value))
				{
					this.SendPropertyChanging();
					this._visualization_column_id = value;
					this.SendPropertyChanged("visualization_column_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_visualization_id", DbType="Int NOT NULL")]
		public int visualization_id
		{
			get
			{
				return this._visualization_id;
			}
			set
			{
				if ((this._visualization_id != value))
				{
					// Once the visualization reference is loaded or assigned, this key can change
					// only through that reference, and setting it directly throws.
					if (this._visualization.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._visualization_id = value;
					this.SendPropertyChanged("visualization_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_entity_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string entity_name
		{
			get
			{
				return this._entity_name;
			}
			set
			{
				// Unlike visualization_id, this key has no guard, and changing it does not rewrite
				// _entity_name in rows already held in _entities.
				if ((this._entity_name != value))
				{
					this.SendPropertyChanging();
					this._entity_name = value;
					this.SendPropertyChanged("entity_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attribute_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string attribute_name
		{
			get
			{
				return this._attribute_name;
			}
			set
			{
				if ((this._attribute_name != value))
				{
					this.SendPropertyChanging();
					this._attribute_name = value;
					this.SendPropertyChanged("attribute_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_attribute_group", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string attribute_group
		{
			get
			{
				return this._attribute_group;
			}
			set
			{
				if ((this._attribute_group != value))
				{
					this.SendPropertyChanging();
					this._attribute_group = value;
					this.SendPropertyChanged("attribute_group");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_column_order", DbType="Int NOT NULL")]
		public int column_order
		{
			get
			{
				return this._column_order;
			}
			set
			{
				if ((this._column_order != value))
				{
					this.SendPropertyChanging();
					this._column_order = value;
					this.SendPropertyChanged("column_order");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_column_sort", DbType="Int")]
		public System.Nullable<int> column_sort
		{
			get
			{
				return this._column_sort;
			}
			set
			{
				// Null and a number compare as different, so clearing or setting the sort raises
				// both events.
				if ((this._column_sort != value))
				{
					this.SendPropertyChanging();
					this._column_sort = value;
					this.SendPropertyChanged("column_sort");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_column_data_type", DbType="Int NOT NULL")]
		public int column_data_type
		{
			get
			{
				return this._column_data_type;
			}
			set
			{
				if ((this._column_data_type != value))
				{
					this.SendPropertyChanging();
					this._column_data_type = value;
					this.SendPropertyChanged("column_data_type");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_column_data_format", DbType="NVarChar(50)")]
		public string column_data_format
		{
			get
			{
				return this._column_data_format;
			}
			set
			{
				if ((this._column_data_format != value))
				{
					this.SendPropertyChanging();
					this._column_data_format = value;
					this.SendPropertyChanged("column_data_format");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_column_search", DbType="Bit")]
		public System.Nullable<bool> column_search
		{
			get
			{
				return this._column_search;
			}
			set
			{
				if ((this._column_search != value))
				{
					this.SendPropertyChanging();
					this._column_search = value;
					this.SendPropertyChanged("column_search");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="visualization_column_visualization_value", Storage="_visualization_values", ThisKey="visualization_column_id", OtherKey="visualization_column_id")]
		public EntitySet<visualization_value> visualization_values
		{
			get
			{
				return this._visualization_values;
			}
			set
			{
				// Assign replaces the contents of the existing set instead of swapping in the
				// given object, so the callbacks built in the constructor stay in use.
				this._visualization_values.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="visualization_column__entity", Storage="__entities", ThisKey="entity_name", OtherKey="entity_name")]
		public EntitySet<_entity> _entities
		{
			get
			{
				return this.__entities;
			}
			set
			{
				this.__entities.Assign(value);
			}
		}
		
		/// <summary>
		/// DeleteOnNull makes LINQ to SQL delete this row on submit when this reference is set to
		/// null, instead of keeping it without a parent.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="visualization_visualization_column", Storage="_visualization", ThisKey="visualization_id", OtherKey="visualization_id", IsForeignKey=true, DeleteOnNull=true, DeleteRule="CASCADE")]
		public visualization visualization
		{
			get
			{
				return this._visualization.Entity;
			}
			set
			{
				visualization previousValue = this._visualization.Entity;
				// The second test lets the first assignment through even when it matches the
				// current value, which marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._visualization.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Cleared first, so any call that Remove makes back into this setter sees
						// no previous parent.
						this._visualization.Entity = null;
						previousValue.visualization_columns.Remove(this);
					}
					this._visualization.Entity = value;
					if ((value != null))
					{
						value.visualization_columns.Add(this);
						// The foreign key is copied from the parent: a visualization with
						// visualization_id 7 leaves this row at 7, and clearing the reference
						// resets it to 0.
						this._visualization_id = value.visualization_id;
					}
					else
					{
						this._visualization_id = default(int);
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
		
		private void attach_visualization_values(visualization_value entity)
		{
			// Raised on this column before the child's reference changes, so listeners on this
			// column hear about the membership change.
			this.SendPropertyChanging();
			entity.visualization_column = this;
		}
		
		private void detach_visualization_values(visualization_value entity)
		{
			this.SendPropertyChanging();
			entity.visualization_column = null;
		}
		
		private void attach__entities(_entity entity)
		{
			this.SendPropertyChanging();
			// The child's setter moves it off its previous column and copies this column's
			// entity_name into its key; for example, adding a row to a column named "X" gives that
			// row entity_name "X".
			entity.visualization_column = this;
		}
		
		private void detach__entities(_entity entity)
		{
			this.SendPropertyChanging();
			// Clearing the child's reference also sets its entity_name key to null.
			entity.visualization_column = null;
		}
	}
}
#pragma warning restore 1591
