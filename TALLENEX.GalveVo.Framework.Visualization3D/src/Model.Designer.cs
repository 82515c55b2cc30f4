namespace TALLENEX.GalveVo.Framework.Visualization3D
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.visualization_value")]
	public class visualization_value : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _visualization_value_id;
		
		private int _visualization_row_id;
		
		private int _visualization_column_id;
		
		private string _value;
		
		private EntityRef<visualization_column> _visualization_column;

		public visualization_value()
		{
			this._visualization_column = default(EntityRef<visualization_column>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_visualization_value_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int visualization_value_id
		{
			get
			{
				return this._visualization_value_id;
			}
			set
			{
				if ((this._visualization_value_id != value))
				{
					this.SendPropertyChanging();
					this._visualization_value_id = value;
					this.SendPropertyChanged("visualization_value_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_visualization_row_id", DbType="Int NOT NULL")]
		public int visualization_row_id
		{
			get
			{
				return this._visualization_row_id;
			}
			set
			{
				if ((this._visualization_row_id != value))
				{
					this.SendPropertyChanging();
					this._visualization_row_id = value;
					this.SendPropertyChanged("visualization_row_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_visualization_column_id", DbType="Int NOT NULL")]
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
					if (this._visualization_column.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._visualization_column_id = value;
					this.SendPropertyChanged("visualization_column_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_value", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string value
		{
			get
			{
				return this._value;
			}
			set
			{
				if ((this._value != value))
				{
					this.SendPropertyChanging();
					this._value = value;
					this.SendPropertyChanged("value");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="visualization_column_visualization_value", Storage="_visualization_column", ThisKey="visualization_column_id", OtherKey="visualization_column_id", IsForeignKey=true, DeleteOnNull=true, DeleteRule="CASCADE")]
		public visualization_column visualization_column
		{
			get
			{
				return this._visualization_column.Entity;
			}
			set
			{
				visualization_column previousValue = this._visualization_column.Entity;
				if (((previousValue != value) 
							|| (this._visualization_column.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._visualization_column.Entity = null;
						previousValue.visualization_values.Remove(this);
					}
					this._visualization_column.Entity = value;
					if ((value != null))
					{
						value.visualization_values.Add(this);
						this._visualization_column_id = value.visualization_column_id;
					}
					else
					{
						this._visualization_column_id = default(int);
					}
					this.SendPropertyChanged("visualization_column");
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.File_location")]
	public class File_location : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _location_id;
		
		private string _location_name;
		
		private bool _enabled;
		
		private EntitySet<File_Import_Definition> _File_Import_Definitions;

		public File_location()
		{
			this._File_Import_Definitions = new EntitySet<File_Import_Definition>(new Action<File_Import_Definition>(this.attach_File_Import_Definitions), new Action<File_Import_Definition>(this.detach_File_Import_Definitions));
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_location_id", AutoSync=AutoSync.OnInsert, DbType="BigInt NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public long location_id
		{
			get
			{
				return this._location_id;
			}
			set
			{
				if ((this._location_id != value))
				{
					this.SendPropertyChanging();
					this._location_id = value;
					this.SendPropertyChanged("location_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_location_name", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string location_name
		{
			get
			{
				return this._location_name;
			}
			set
			{
				if ((this._location_name != value))
				{
					this.SendPropertyChanging();
					this._location_name = value;
					this.SendPropertyChanged("location_name");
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="File_location_File_Import_Definition", Storage="_File_Import_Definitions", ThisKey="location_id", OtherKey="file_location_id")]
		public EntitySet<File_Import_Definition> File_Import_Definitions
		{
			get
			{
				return this._File_Import_Definitions;
			}
			set
			{
				this._File_Import_Definitions.Assign(value);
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
		
		private void attach_File_Import_Definitions(File_Import_Definition entity)
		{
			this.SendPropertyChanging();
			entity.File_location = this;
		}
		
		private void detach_File_Import_Definitions(File_Import_Definition entity)
		{
			this.SendPropertyChanging();
			entity.File_location = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.visualization_fid")]
	public class visualization_fid : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private long _visualization_fid_id;
		
		private int _visualization_id;
		
		private string _entity_name;
		
		private long _file_import_definition_id;
		
		private EntityRef<File_Import_Definition> _File_Import_Definition;

		public visualization_fid()
		{
			this._File_Import_Definition = default(EntityRef<File_Import_Definition>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_visualization_fid_id", AutoSync=AutoSync.OnInsert, DbType="BigInt NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public long visualization_fid_id
		{
			get
			{
				return this._visualization_fid_id;
			}
			set
			{
				if ((this._visualization_fid_id != value))
				{
					this.SendPropertyChanging();
					this._visualization_fid_id = value;
					this.SendPropertyChanged("visualization_fid_id");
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
				if ((this._entity_name != value))
				{
					this.SendPropertyChanging();
					this._entity_name = value;
					this.SendPropertyChanged("entity_name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_file_import_definition_id", DbType="BigInt NOT NULL")]
		public long file_import_definition_id
		{
			get
			{
				return this._file_import_definition_id;
			}
			set
			{
				if ((this._file_import_definition_id != value))
				{
					if (this._File_Import_Definition.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._file_import_definition_id = value;
					this.SendPropertyChanged("file_import_definition_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="File_Import_Definition_visualization_fid", Storage="_File_Import_Definition", ThisKey="file_import_definition_id", OtherKey="file_import_definition_id", IsForeignKey=true)]
		public File_Import_Definition File_Import_Definition
		{
			get
			{
				return this._File_Import_Definition.Entity;
			}
			set
			{
				File_Import_Definition previousValue = this._File_Import_Definition.Entity;
				if (((previousValue != value) 
							|| (this._File_Import_Definition.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._File_Import_Definition.Entity = null;
						previousValue.visualization_fids.Remove(this);
					}
					this._File_Import_Definition.Entity = value;
					if ((value != null))
					{
						value.visualization_fids.Add(this);
						this._file_import_definition_id = value.file_import_definition_id;
					}
					else
					{
						this._file_import_definition_id = default(long);
					}
					this.SendPropertyChanged("File_Import_Definition");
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
