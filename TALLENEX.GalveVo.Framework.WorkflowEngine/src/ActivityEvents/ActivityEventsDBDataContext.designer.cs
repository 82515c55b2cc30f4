#pragma warning disable 1591

namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.task_parameter")]
	public partial class m_task_parameter : INotifyPropertyChanging, INotifyPropertyChanged
	{
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
				private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _task_parameter_id;

		private string _task_parameter_name;

		private int _task_id;

		private int _parameter_type_id;

		private int _parameter_data_type_id;

		private int _parameter_order;

		private string _parameter_value;

		private EntityRef<m_parameter_type> _parameter_type;

		private EntityRef<m_data_type> _data_type;

		private EntityRef<m_task> _m_task;

		public m_task_parameter()
		{
			this._parameter_type = default(EntityRef<m_parameter_type>);
			this._data_type = default(EntityRef<m_data_type>);
			this._m_task = default(EntityRef<m_task>);
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_task_parameter_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int task_parameter_id
		{
			get
			{
				return this._task_parameter_id;
			}
			set
			{
				if ((this._task_parameter_id != value))
				{
					this.Ontask_parameter_idChanging(value);
					this.SendPropertyChanging();
					this._task_parameter_id = value;
					this.SendPropertyChanged("task_parameter_id");
					this.Ontask_parameter_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_task_parameter_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string task_parameter_name
		{
			get
			{
				return this._task_parameter_name;
			}
			set
			{
				if ((this._task_parameter_name != value))
				{
					this.Ontask_parameter_nameChanging(value);
					this.SendPropertyChanging();
					this._task_parameter_name = value;
					this.SendPropertyChanged("task_parameter_name");
					this.Ontask_parameter_nameChanged();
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
					if (this._m_task.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Ontask_idChanging(value);
					this.SendPropertyChanging();
					this._task_id = value;
					this.SendPropertyChanged("task_id");
					this.Ontask_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parameter_type_id", DbType="Int NOT NULL")]
		public int parameter_type_id
		{
			get
			{
				return this._parameter_type_id;
			}
			set
			{
				if ((this._parameter_type_id != value))
				{
					if (this._parameter_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Onparameter_type_idChanging(value);
					this.SendPropertyChanging();
					this._parameter_type_id = value;
					this.SendPropertyChanged("parameter_type_id");
					this.Onparameter_type_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parameter_data_type_id", DbType="Int NOT NULL")]
		public int parameter_data_type_id
		{
			get
			{
				return this._parameter_data_type_id;
			}
			set
			{
				if ((this._parameter_data_type_id != value))
				{
					if (this._data_type.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.Onparameter_data_type_idChanging(value);
					this.SendPropertyChanging();
					this._parameter_data_type_id = value;
					this.SendPropertyChanged("parameter_data_type_id");
					this.Onparameter_data_type_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parameter_order", DbType="Int NOT NULL")]
		public int parameter_order
		{
			get
			{
				return this._parameter_order;
			}
			set
			{
				if ((this._parameter_order != value))
				{
					this.Onparameter_orderChanging(value);
					this.SendPropertyChanging();
					this._parameter_order = value;
					this.SendPropertyChanged("parameter_order");
					this.Onparameter_orderChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parameter_value", DbType="NVarChar(4000)")]
		public string parameter_value
		{
			get
			{
				return this._parameter_value;
			}
			set
			{
				if ((this._parameter_value != value))
				{
					this.Onparameter_valueChanging(value);
					this.SendPropertyChanging();
					this._parameter_value = value;
					this.SendPropertyChanged("parameter_value");
					this.Onparameter_valueChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_parameter_type_m_task_parameter", Storage="_parameter_type", ThisKey="parameter_type_id", OtherKey="parameter_type_id", IsForeignKey=true)]
		public m_parameter_type m_parameter_type
		{
			get
			{
				return this._parameter_type.Entity;
			}
			set
			{
				m_parameter_type previousValue = this._parameter_type.Entity;
				if (((previousValue != value) 
							|| (this._parameter_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._parameter_type.Entity = null;
						previousValue.m_task_parameters.Remove(this);
					}
					this._parameter_type.Entity = value;
					if ((value != null))
					{
						value.m_task_parameters.Add(this);
						this._parameter_type_id = value.parameter_type_id;
					}
					else
					{
						this._parameter_type_id = default(int);
					}
					this.SendPropertyChanged("m_parameter_type");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_data_type_m_task_parameter", Storage="_data_type", ThisKey="parameter_data_type_id", OtherKey="data_type_id", IsForeignKey=true)]
		public m_data_type m_data_type
		{
			get
			{
				return this._data_type.Entity;
			}
			set
			{
				m_data_type previousValue = this._data_type.Entity;
				if (((previousValue != value) 
							|| (this._data_type.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._data_type.Entity = null;
						previousValue.m_task_parameters.Remove(this);
					}
					this._data_type.Entity = value;
					if ((value != null))
					{
						value.m_task_parameters.Add(this);
						this._parameter_data_type_id = value.data_type_id;
					}
					else
					{
						this._parameter_data_type_id = default(int);
					}
					this.SendPropertyChanged("m_data_type");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_task_m_task_parameter", Storage="_m_task", ThisKey="task_id", OtherKey="task_id", IsForeignKey=true)]
		public m_task m_task
		{
			get
			{
				return this._m_task.Entity;
			}
			set
			{
				m_task previousValue = this._m_task.Entity;
				if (((previousValue != value) 
							|| (this._m_task.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._m_task.Entity = null;
						previousValue.m_task_parameters.Remove(this);
					}
					this._m_task.Entity = value;
					if ((value != null))
					{
						value.m_task_parameters.Add(this);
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

		partial void OnCreated();

		partial void Ontask_parameter_idChanging(int value);

		partial void Ontask_parameter_idChanged();

		partial void Ontask_parameter_nameChanging(string value);

		partial void Ontask_parameter_nameChanged();

		partial void Ontask_idChanging(int value);

		partial void Ontask_idChanged();

		partial void Onparameter_type_idChanging(int value);

		partial void Onparameter_type_idChanged();

		partial void Onparameter_data_type_idChanging(int value);

		partial void Onparameter_data_type_idChanged();

		partial void Onparameter_orderChanging(int value);

		partial void Onparameter_orderChanged();

		partial void Onparameter_valueChanging(string value);

		partial void Onparameter_valueChanged();
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.parameter_type")]
	public partial class m_parameter_type : INotifyPropertyChanging, INotifyPropertyChanged
	{
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
				private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _parameter_type_id;

		private string _parameter_type_name;

		private EntitySet<m_task_parameter> _task_parameters;

		public m_parameter_type()
		{
			this._task_parameters = new EntitySet<m_task_parameter>(new Action<m_task_parameter>(this.attach_task_parameters), new Action<m_task_parameter>(this.detach_task_parameters));
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parameter_type_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int parameter_type_id
		{
			get
			{
				return this._parameter_type_id;
			}
			set
			{
				if ((this._parameter_type_id != value))
				{
					this.Onparameter_type_idChanging(value);
					this.SendPropertyChanging();
					this._parameter_type_id = value;
					this.SendPropertyChanged("parameter_type_id");
					this.Onparameter_type_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_parameter_type_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string parameter_type_name
		{
			get
			{
				return this._parameter_type_name;
			}
			set
			{
				if ((this._parameter_type_name != value))
				{
					this.Onparameter_type_nameChanging(value);
					this.SendPropertyChanging();
					this._parameter_type_name = value;
					this.SendPropertyChanged("parameter_type_name");
					this.Onparameter_type_nameChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_parameter_type_m_task_parameter", Storage="_task_parameters", ThisKey="parameter_type_id", OtherKey="parameter_type_id")]
		public EntitySet<m_task_parameter> m_task_parameters
		{
			get
			{
				return this._task_parameters;
			}
			set
			{
				this._task_parameters.Assign(value);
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

		partial void OnCreated();

		partial void Onparameter_type_idChanging(int value);

		partial void Onparameter_type_idChanged();

		partial void Onparameter_type_nameChanging(string value);

		partial void Onparameter_type_nameChanged();
		
		private void attach_task_parameters(m_task_parameter entity)
		{
			this.SendPropertyChanging();
			entity.m_parameter_type = this;
		}
		
		private void detach_task_parameters(m_task_parameter entity)
		{
			this.SendPropertyChanging();
			entity.m_parameter_type = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.data_type")]
	public partial class m_data_type : INotifyPropertyChanging, INotifyPropertyChanged
	{
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
				private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _data_type_id;

		private string _data_type_name;

		private EntitySet<m_task_parameter> _task_parameters;

		public m_data_type()
		{
			this._task_parameters = new EntitySet<m_task_parameter>(new Action<m_task_parameter>(this.attach_task_parameters), new Action<m_task_parameter>(this.detach_task_parameters));
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_type_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int data_type_id
		{
			get
			{
				return this._data_type_id;
			}
			set
			{
				if ((this._data_type_id != value))
				{
					this.Ondata_type_idChanging(value);
					this.SendPropertyChanging();
					this._data_type_id = value;
					this.SendPropertyChanged("data_type_id");
					this.Ondata_type_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_data_type_name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string data_type_name
		{
			get
			{
				return this._data_type_name;
			}
			set
			{
				if ((this._data_type_name != value))
				{
					this.Ondata_type_nameChanging(value);
					this.SendPropertyChanging();
					this._data_type_name = value;
					this.SendPropertyChanged("data_type_name");
					this.Ondata_type_nameChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_data_type_m_task_parameter", Storage="_task_parameters", ThisKey="data_type_id", OtherKey="parameter_data_type_id")]
		public EntitySet<m_task_parameter> m_task_parameters
		{
			get
			{
				return this._task_parameters;
			}
			set
			{
				this._task_parameters.Assign(value);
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

		partial void OnCreated();

		partial void Ondata_type_idChanging(int value);

		partial void Ondata_type_idChanged();

		partial void Ondata_type_nameChanging(string value);

		partial void Ondata_type_nameChanged();
		
		private void attach_task_parameters(m_task_parameter entity)
		{
			this.SendPropertyChanging();
			entity.m_data_type = this;
		}
		
		private void detach_task_parameters(m_task_parameter entity)
		{
			this.SendPropertyChanging();
			entity.m_data_type = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="adm.task_type")]
	public partial class m_task_type : INotifyPropertyChanging, INotifyPropertyChanged
	{
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
				private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _task_type_id;

		private string _task_type_name;

		private EntitySet<m_task> _m_tasks;

		public m_task_type()
		{
			this._m_tasks = new EntitySet<m_task>(new Action<m_task>(this.attach_m_tasks), new Action<m_task>(this.detach_m_tasks));
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_task_type_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int task_type_id
		{
			get
			{
				return this._task_type_id;
			}
			set
			{
				if ((this._task_type_id != value))
				{
					this.Ontask_type_idChanging(value);
					this.SendPropertyChanging();
					this._task_type_id = value;
					this.SendPropertyChanged("task_type_id");
					this.Ontask_type_idChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_task_type_name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string task_type_name
		{
			get
			{
				return this._task_type_name;
			}
			set
			{
				if ((this._task_type_name != value))
				{
					this.Ontask_type_nameChanging(value);
					this.SendPropertyChanging();
					this._task_type_name = value;
					this.SendPropertyChanged("task_type_name");
					this.Ontask_type_nameChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="m_task_type_m_task", Storage="_m_tasks", ThisKey="task_type_id", OtherKey="task_type_id")]
		public EntitySet<m_task> m_tasks
		{
			get
			{
				return this._m_tasks;
			}
			set
			{
				this._m_tasks.Assign(value);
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

		partial void OnCreated();

		partial void Ontask_type_idChanging(int value);

		partial void Ontask_type_idChanged();

		partial void Ontask_type_nameChanging(string value);

		partial void Ontask_type_nameChanged();
		
		private void attach_m_tasks(m_task entity)
		{
			this.SendPropertyChanging();
			entity.m_task_type = this;
		}
		
		private void detach_m_tasks(m_task entity)
		{
			this.SendPropertyChanging();
			entity.m_task_type = null;
		}
	}
}
#pragma warning restore 1591
