/*
 * Maps rows of the adm.File_Import_Definition table to objects for LINQ to SQL. Each column setter
 * does nothing when the value is unchanged. Otherwise it raises PropertyChanging before the write
 * and PropertyChanged after it, so a change tracker can record the edit. The entity points to one
 * File_location through file_location_id and holds many visualization_fid rows in an EntitySet.
 * The set's attach and detach callbacks set each child's link back to this definition. The
 * file_location_id key can be set directly only while no File_location entity is loaded or
 * assigned; otherwise it changes through the File_location property.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.File_Import_Definition")]
	public class File_Import_Definition : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is used for every PropertyChanging
		/// event, so handlers cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _file_import_definition_id;
		
		private string _file_import_definition_name;
		
		private string _file_name_filter;
		
		private System.Nullable<long> _file_location_id;
		
		private string _import_type;
		
		private System.Nullable<bool> _enabled;
		
		private bool _deleted;
		
		private EntitySet<visualization_fid> _visualization_fids;
		
		private EntityRef<File_location> _File_location;

		public File_Import_Definition()
		{
			// The two callbacks run when items enter or leave the set, so each child's
			// File_Import_Definition always points at the set that holds it.
			this._visualization_fids = new EntitySet<visualization_fid>(new Action<visualization_fid>(this.attach_visualization_fids), new Action<visualization_fid>(this.detach_visualization_fids));
			this._File_location = default(EntityRef<File_location>);
		}

		/// <summary>
		/// The database generates this identity key, and AutoSync.OnInsert reads the assigned value
		/// back into the object after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_file_import_definition_id", AutoSync=AutoSync.OnInsert, DbType="BigInt NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public long file_import_definition_id
		{
			get
			{
				return this._file_import_definition_id;
			}
			set
			{
				// Assigning the same value again raises no events, so the row is not marked as
				// changed.
				if ((this._file_import_definition_id != value))
				{
					this.SendPropertyChanging();
					this._file_import_definition_id = value;
					this.SendPropertyChanged("file_import_definition_id");
				}
			}
		}

		/// <summary>
		/// The column is named file_import_definition, which differs from the property name, so
		/// queries against the table must use the column name.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="file_import_definition", Storage="_file_import_definition_name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string file_import_definition_name
		{
			get
			{
				return this._file_import_definition_name;
			}
			set
			{
				if ((this._file_import_definition_name != value))
				{
					this.SendPropertyChanging();
					this._file_import_definition_name = value;
					this.SendPropertyChanged("file_import_definition_name");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_file_name_filter", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string file_name_filter
		{
			get
			{
				return this._file_name_filter;
			}
			set
			{
				if ((this._file_name_filter != value))
				{
					this.SendPropertyChanging();
					this._file_name_filter = value;
					this.SendPropertyChanged("file_name_filter");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_file_location_id", DbType="BigInt")]
		public System.Nullable<long> file_location_id
		{
			get
			{
				return this._file_location_id;
			}
			set
			{
				// For Nullable<long>, null and 0 compare as different, so moving from null to 0
				// counts as a change.
				if ((this._file_location_id != value))
				{
					// A loaded or assigned File_location already fixes this key, so a direct
					// change would disagree with it and throws instead.
					if (this._File_location.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._file_location_id = value;
					this.SendPropertyChanged("file_location_id");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_import_type", DbType="NChar(10)")]
		public string import_type
		{
			get
			{
				return this._import_type;
			}
			set
			{
				if ((this._import_type != value))
				{
					this.SendPropertyChanging();
					this._import_type = value;
					this.SendPropertyChanged("import_type");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_enabled", DbType="Bit")]
		public System.Nullable<bool> enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				// A change from null to false counts as a change and raises both events, because
				// the nullable values are not equal.
				if ((this._enabled != value))
				{
					this.SendPropertyChanging();
					this._enabled = value;
					this.SendPropertyChanged("enabled");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_deleted", DbType="Bit NOT NULL")]
		public bool deleted
		{
			get
			{
				return this._deleted;
			}
			set
			{
				if ((this._deleted != value))
				{
					this.SendPropertyChanging();
					this._deleted = value;
					this.SendPropertyChanged("deleted");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="File_Import_Definition_visualization_fid", Storage="_visualization_fids", ThisKey="file_import_definition_id", OtherKey="file_import_definition_id")]
		public EntitySet<visualization_fid> visualization_fids
		{
			get
			{
				return this._visualization_fids;
			}
			set
			{
				// Assign replaces the contents of the existing set rather than the set object
				// itself, so the attach and detach callbacks run for the items added and removed.
				this._visualization_fids.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="File_location_File_Import_Definition", Storage="_File_location", ThisKey="file_location_id", OtherKey="location_id", IsForeignKey=true)]
		public File_location File_location
		{
			get
			{
				return this._File_location.Entity;
			}
			set
			{
				File_location previousValue = this._File_location.Entity;
				// The second condition lets an assignment still run when nothing has been loaded
				// or assigned yet, even if both the old and new values are null.
				if (((previousValue != value) 
							|| (this._File_location.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The old reference is cleared, and this entity is then removed from the
						// previous location's list, before the new value is stored.
						this._File_location.Entity = null;
						previousValue.File_Import_Definitions.Remove(this);
					}
					this._File_location.Entity = value;
					if ((value != null))
					{
						value.File_Import_Definitions.Add(this);
						// The foreign key is copied from the new parent's location_id so the
						// column matches the association. A null parent resets the key to null
						// below.
						this._file_location_id = value.location_id;
					}
					else
					{
						this._file_location_id = default(Nullable<long>);
					}
					this.SendPropertyChanged("File_location");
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

		private void attach_visualization_fids(visualization_fid entity)
		{
			// PropertyChanging is raised first so this definition is reported as changing before
			// its child's back-reference is set.
			this.SendPropertyChanging();
			entity.File_Import_Definition = this;
		}

		private void detach_visualization_fids(visualization_fid entity)
		{
			// On removal from the set, the child's reference to this definition is cleared.
			this.SendPropertyChanging();
			entity.File_Import_Definition = null;
		}
	}
}
#pragma warning restore 1591
