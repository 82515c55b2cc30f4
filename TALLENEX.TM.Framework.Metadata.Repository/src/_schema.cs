/*
 * Maps one row of mdm.[_schema] for LINQ to SQL: a schema under a repository whose primary key is
 * also an _object row's key, and which owns sets of entities and of schema-type links. Single
 * references sit in EntityRef fields. Child rows sit in EntitySet fields whose attach and detach
 * callbacks set each child's _schema, so adding or removing a child updates both ends. A key
 * column can't be set directly once its reference is loaded or assigned.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace TALLENEX.TM.Framework.Metadata.Repository {
	/// <summary>
	/// A schema of a repository; shares its key with an _object row and holds entities and its schema
	/// type links.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_schema]")]
	public class _schema : IMetadataObject, INotifyPropertyChanging, INotifyPropertyChanged {
		
		private long _schema_id;
		
		private string _schema_name;
		
		private string _schema_label;
		
		private long _repository_id;
		
		private EntityRef<_object> __object;
		
		private EntityRef<_repository> __repository;
		
		private EntitySet<_schema_schema_type> __schema_schema_types;
		
		private EntitySet<_entity> __entities;
		
		public _schema()
		{
			// Add on a set runs its attach callback and Remove runs its detach callback, so each
			// child's _schema follows its membership.
			this.__schema_schema_types = new EntitySet<_schema_schema_type>(new Action<_schema_schema_type>(this.attach__schema_schema_types), new Action<_schema_schema_type>(this.detach__schema_schema_types));
			this.__entities = new EntitySet<_entity>(new Action<_entity>(this.attach__entities), new Action<_entity>(this.detach__entities));
			this.__object = default(EntityRef<_object>);
			this.__repository = default(EntityRef<_repository>);
		}
		
		/// <summary>
		/// Primary key shared with _object; set it directly only before _object is loaded or
		/// assigned, since that setter copies object_id into it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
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
					if (this.__object.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._schema_id = value;
					this.SendPropertyChanged("schema_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_name", DbType="nvarchar(256) NOT NULL", CanBeNull=false)]
		public string schema_name
		{
			get
			{
				return this._schema_name;
			}
			set
			{
				if ((this._schema_name != value))
				{
					this.SendPropertyChanging();
					this._schema_name = value;
					this.SendPropertyChanged("schema_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_schema_label", DbType="nvarchar(256)")]
		public string schema_label
		{
			get
			{
				return this._schema_label;
			}
			set
			{
				if ((this._schema_label != value))
				{
					this.SendPropertyChanging();
					this._schema_label = value;
					this.SendPropertyChanged("schema_label");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_repository_id", DbType="BigInt NOT NULL")]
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
					// Once _repository is loaded or assigned, move the schema by assigning
					// _repository, which also updates both repositories' _schemas.
					if (this.__repository.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._repository_id = value;
					this.SendPropertyChanged("repository_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object__schema", Storage="__object", ThisKey="schema_id", OtherKey="object_id", IsForeignKey=true)]
		public _object _object
		{
			get
			{
				return this.__object.Entity;
			}
			set
			{
				_object previousValue = this.__object.Entity;
				// Also runs when nothing was loaded or assigned, so a first assignment of null
				// still marks the reference and sets schema_id to 0.
				if (((previousValue != value) 
							|| (this.__object.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// This side is cleared first, so a call back here from the old object's
						// _schema setter finds null already assigned and does nothing.
						this.__object.Entity = null;
						previousValue._schema = null;
					}
					this.__object.Entity = value;
					if ((value != null))
					{
						value._schema = this;
						this._schema_id = value.object_id;
					}
					else
					{
						this._schema_id = default(long);
					}
					this.SendPropertyChanged("_object");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_repository__schema", Storage="__repository", ThisKey="repository_id", OtherKey="repository_id", IsForeignKey=true)]
		public _repository _repository
		{
			get
			{
				return this.__repository.Entity;
			}
			set
			{
				_repository previousValue = this.__repository.Entity;
				if (((previousValue != value) 
							|| (this.__repository.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.__repository.Entity = null;
						// The old repository loses this schema and the new one gains it; then
						// repository_id copies the new repository's repository_id, or 0 for null.
						previousValue._schemas.Remove(this);
					}
					this.__repository.Entity = value;
					if ((value != null))
					{
						value._schemas.Add(this);
						this._repository_id = value.repository_id;
					}
					else
					{
						this._repository_id = default(long);
					}
					this.SendPropertyChanged("_repository");
				}
			}
		}
		
		/// <summary>
		/// No IsForeignKey: the child rows hold schema_id, and this side only lists them.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_schema__schema_schema_type", Storage="__schema_schema_types", ThisKey="schema_id", OtherKey="schema_id")]
		public EntitySet<_schema_schema_type> _schema_schema_types
		{
			get
			{
				return this.__schema_schema_types;
			}
			set
			{
				// Assign swaps the contents, not the field, so callers holding the set keep seeing
				// current data; items added or removed pass through the attach or detach
				// callbacks.
				this.__schema_schema_types.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_schema__entity", Storage="__entities", ThisKey="schema_id", OtherKey="schema_id")]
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
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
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
		
		private void attach__schema_schema_types(_schema_schema_type entity)
		{
			// Runs when a link is added to the set: the schema raises PropertyChanging for
			// tracking, and the child's back-reference is pointed here to match.
			this.SendPropertyChanging();
			entity._schema = this;
		}
		
		private void detach__schema_schema_types(_schema_schema_type entity)
		{
			this.SendPropertyChanging();
			// Runs on removal; nulling the back-reference leaves the child with no schema instead
			// of one still pointing here.
			entity._schema = null;
		}
		
		private void attach__entities(_entity entity)
		{
			this.SendPropertyChanging();
			// Same as the link callbacks: adding an _entity to _entities makes this its schema.
			entity._schema = this;
		}
		
		private void detach__entities(_entity entity)
		{
			this.SendPropertyChanging();
			// Removing an _entity from _entities leaves it with no schema.
			entity._schema = null;
		}
	}
}
