/*
 * Maps one row of the mdm._identifier table to a LINQ to SQL entity that holds a nullable object
 * type key and a last identifier. Change notifications are raised around each column write. The
 * _object_type association keeps object_type_id and that type's _identifiers collection in step.
 * The static GetNextIdentifier overloads are how other entities get new keys. They all pass
 * through one method, which calls the data context with an optional type name and an increment.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;

namespace TALLENEX.TM.Framework.Metadata.Repository
{
	/// <summary>
	/// There are no comments for mdm._identifier in the schema.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="mdm.[_identifier]")]
	public class _identifier : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private long _identifier_id;
		
		private System.Nullable<long> _object_type_id;

		private System.Nullable<long> _last_identifier;

		private EntityRef<_object_type> __object_type;

		public _identifier()
		{
			this.__object_type = default(EntityRef<_object_type>);
		}

		/// <summary>
		/// Every instance shares this one object, so the changing event never names the property
		/// and listeners learn only that some column is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_identifier_id", DbType="BigInt NOT NULL", IsPrimaryKey=true)]
		public long identifier_id
		{
			get
			{
				return this._identifier_id;
			}
			set
			{
				// An equal value returns early, so assigning the current key raises no events and
				// does not mark the row as changed.
				if ((this._identifier_id != value))
				{
					this.SendPropertyChanging();
					this._identifier_id = value;
					this.SendPropertyChanged("identifier_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_object_type_id", DbType="BigInt")]
		public System.Nullable<long> object_type_id
		{
			get
			{
				return this._object_type_id;
			}
			set
			{
				if ((this._object_type_id != value))
				{
					// Once the _object_type reference has been loaded or assigned, the key can
					// only change through that reference. Writing the raw id here would leave the
					// two out of step, so LINQ to SQL's exception is thrown instead.
					if (this.__object_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._object_type_id = value;
					this.SendPropertyChanged("object_type_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_last_identifier", DbType="BigInt")]
		public System.Nullable<long> last_identifier
		{
			get
			{
				return this._last_identifier;
			}
			set
			{
				if ((this._last_identifier != value))
				{
					this.SendPropertyChanging();
					this._last_identifier = value;
					this.SendPropertyChanged("last_identifier");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="_object_type__identifier", Storage="__object_type", ThisKey="object_type_id", OtherKey="object_type_id", IsForeignKey=true)]
		public _object_type _object_type
		{
			get
			{
				return this.__object_type.Entity;
			}
			set
			{
				_object_type previousValue = this.__object_type.Entity;
				// The block also runs when the value is the same but the reference was never
				// loaded or assigned. So the first assignment, even of null, marks the reference
				// as assigned.
				if (((previousValue != value) 
							|| (this.__object_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old type is detached first and this row is removed from its _identifiers
					// collection, so the old type no longer lists it.
					if ((previousValue != null))
					{
						this.__object_type.Entity = null;
						previousValue._identifiers.Remove(this);
					}
					this.__object_type.Entity = value;
					if ((value != null))
					{
						value._identifiers.Add(this);
						// This writes the backing field rather than object_type_id, because that
						// setter would throw now that the reference holds a value.
						this._object_type_id = value.object_type_id;
					}
					else
					{
						// With no type, the nullable key becomes null.
						this._object_type_id = default(Nullable<long>);
					}
					this.SendPropertyChanged("_object_type");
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

        /// <summary>
        /// Only o's runtime type name is used: an _object instance sends "_object", and null sends
        /// no name. nextIdentifier starts at 0 and is overwritten through the ref argument. If the
        /// call leaves it null, reading Value throws InvalidOperationException.
        /// </summary>
        public static long GetNextIdentifier(Object o, MetadataRepositoryDataContext rdc, long increment)
        {
            // Invoke stored procedure mdm.GetNextIdentifier to get the next identifier.
            long? nextIdentifier = 0;
            
            if (o == null)
                rdc.GetNextIdentifier(null, ref nextIdentifier, increment);
            else
                rdc.GetNextIdentifier(o.GetType().Name, ref nextIdentifier, increment);

            return nextIdentifier.Value;
        }

        /// <summary>
        /// This is an untyped request for a single identifier, the same as passing null and an
        /// increment of 1.
        /// </summary>
        public static long GetNextIdentifier(MetadataRepositoryDataContext rdc)
        {
            return GetNextIdentifier(null, rdc, 1);
        }

        /// <summary>
        /// This is an untyped request with an increment the caller chooses.
        /// </summary>
        public static long GetNextIdentifier(MetadataRepositoryDataContext rdc, long increment)
        {
            return GetNextIdentifier(null, rdc, increment);
        }


	}
}
