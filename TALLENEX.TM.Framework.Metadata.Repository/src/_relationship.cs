/*
 * Maps one row of mdm.[_relationship] for LINQ to SQL: a named link from a child attribute to a
 * parent entity whose primary key is also the key of an _object row. Key columns live in plain
 * fields and related objects in EntityRef fields. Each association setter keeps both ends and the
 * copied key column in step. Every write raises PropertyChanging before it and PropertyChanged
 * after it, so a tracking DataContext can keep the old value first.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	/// <summary>
	/// A reference from a child attribute to a parent entity; shares its key with an _object row.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_relationship]")]
	public class _relationship : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		/// <summary>
		/// Primary key; once _object is assigned it equals that object's object_id, and assigning
		/// null to _object resets it to 0.
		/// </summary>
		private long _relationship_id;
		
		private string _relationship_name;
		
		private string _relationship_label;
		
		private long _parent_entity_id;
		
		private long _child_attribute_id;
		
		/// <summary>
		/// HasLoadedOrAssignedValue on each reference turns true once the row is loaded through the
		/// association or any value is assigned, even null.
		/// </summary>
		private EntityRef<_object> __object;
		
		private EntityRef<_entity> __parent_entity;
		
		private EntityRef<_attribute> __child_attribute;
		
		public _relationship()
		{
			// All three references start unloaded, so the key columns can be set directly until an
			// association is loaded or assigned.
			this.__object = default(EntityRef<_object>);
			this.__parent_entity = default(EntityRef<_entity>);
			this.__child_attribute = default(EntityRef<_attribute>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_relationship_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long relationship_id
		{
			get
			{
				return this._relationship_id;
			}
			set
			{
				if ((this._relationship_id != value))
				{
					// Once _object is loaded or assigned, the key must come from that object:
					// change it through _object, or this throws.
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._relationship_id = value;
					this.SendPropertyChanged("relationship_id");
				}
			}
		}
		
		/// <summary>
		/// The setter accepts null, but the mapping marks the column NOT NULL and CanBeNull=false.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_relationship_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string relationship_name
		{
			get
			{
				return this._relationship_name;
			}
			set
			{
				if ((this._relationship_name != value))
				{
					this.SendPropertyChanging();
					this._relationship_name = value;
					this.SendPropertyChanged("relationship_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_relationship_label", DbType="nvarchar(256)")]
		public string relationship_label
		{
			get
			{
				return this._relationship_label;
			}
			set
			{
				if ((this._relationship_label != value))
				{
					this.SendPropertyChanging();
					this._relationship_label = value;
					this.SendPropertyChanged("relationship_label");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parent_entity_id", DbType="BigInt NOT NULL")]
		public long parent_entity_id
		{
			get
			{
				return this._parent_entity_id;
			}
			set
			{
				if ((this._parent_entity_id != value))
				{
					// Same guard as the key: once _parent_entity is loaded or assigned, move the
					// relationship by assigning _parent_entity.
					if (this.__parent_entity.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._parent_entity_id = value;
					this.SendPropertyChanged("parent_entity_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_child_attribute_id", DbType="BigInt NOT NULL")]
		public long child_attribute_id
		{
			get
			{
				return this._child_attribute_id;
			}
			set
			{
				if ((this._child_attribute_id != value))
				{
					if (this.__child_attribute.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._child_attribute_id = value;
					this.SendPropertyChanged("child_attribute_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__relationship", Storage="__object", ThisKey="relationship_id", OtherKey="object_id", IsForeignKey=true)]
		public _object _object
		{
			get
			{
				return this.__object.Entity;
			}
			set
			{
				_object previousValue = this.__object.Entity;
				// Also proceeds when nothing was loaded or assigned yet, so assigning null to a
				// fresh instance still marks the reference assigned and sets relationship_id to 0.
				if (((previousValue != value) 
							|| (this.__object.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// This side is cleared before the old _object is told; if its
						// _relationship setter calls back here with null, the check above finds
						// null already assigned and stops.
						this.__object.Entity = null;
						previousValue._relationship = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._relationship = this;
						// Copies the key so the column matches the object: an _object with
						// object_id 42 makes relationship_id 42.
						this._relationship_id = value.object_id;
					}
					else
					{
						this._relationship_id = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_entity__relationship", Storage="__parent_entity", ThisKey="parent_entity_id", OtherKey="entity_id", IsForeignKey=true)]
		public _entity _parent_entity
		{
			get
			{
				return this.__parent_entity.Entity;
			}
			set
			{
				_entity previousValue = this.__parent_entity.Entity;
				if (((previousValue != value) 
							|| (this.__parent_entity.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__parent_entity.Entity = null;
						// The old parent's _relationships loses this row and the new parent's
						// gains it, so both lists reflect the move without a reload.
						previousValue._relationships.Remove(this);
					}
					this.__parent_entity.Entity = value;
					if ((value != null))
					{
						value._relationships.Add(this);
						// parent_entity_id follows the new entity's entity_id; null gives 0.
						this._parent_entity_id = value.entity_id;
					}
					else
					{
						this._parent_entity_id = default(long);
					}
					this.SendPropertyChanged("_parent_entity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_attribute__relationship", Storage="__child_attribute", ThisKey="child_attribute_id", OtherKey="attribute_id", IsForeignKey=true)]
		public _attribute _child_attribute
		{
			get
			{
				return this.__child_attribute.Entity;
			}
			set
			{
				// Same steps as _parent_entity, against the attribute's _relationships list and
				// attribute_id.
				_attribute previousValue = this.__child_attribute.Entity;
				if (((previousValue != value) 
							|| (this.__child_attribute.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__child_attribute.Entity = null;
						previousValue._relationships.Remove(this);
					}
					this.__child_attribute.Entity = value;
					if ((value != null))
					{
						value._relationships.Add(this);
						this._child_attribute_id = value.attribute_id;
					}
					else
					{
						this._child_attribute_id = default(long);
					}
					this.SendPropertyChanged("_child_attribute");
				}
			}
		}
		
		/// <summary>
		/// One shared instance with an empty property name, reused for every PropertyChanging event
		/// from every instance.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before each write; LINQ to SQL change tracking uses it to keep the original
		/// values for SubmitChanges.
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
	}
}
