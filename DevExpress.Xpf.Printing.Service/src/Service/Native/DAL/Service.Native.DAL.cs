/*
 * Declares two small data-access contracts. One yields an XPO data store for a given schema
 * auto-creation option. The other exposes the names of properties that have changed, as a list of
 * strings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Printing.Service.Native.DAL.Persistent;
using DevExpress.Xpf.Printing.Service.ConfigSections;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpf.Printing.Service.Native.Services;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Common;
using DevExpress.XtraPrinting.Export;
using DevExpress.Xpf.Printing.Service.Native.DAL.Collections;
using System.Windows.Markup;
using DevExpress.XtraPrinting.XamlExport;
using DevExpress.Xpf.Printing.Service.Native.DAL.DataStoreCreators;
using DevExpress.Xpf.Printing.Service.HostServices;
using System.ServiceModel;
using DevExpress.Xpf.Printing.Service.Native.DAL.HiddenProperties;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpf.Printing.Service.Native.DAL {
	public interface IDataStoreCreator {
		/// <summary>
		/// The AutoCreateOption passed in decides whether the returned store may create or update
		/// the database schema.
		/// </summary>
		IDataStore GetDataStore(AutoCreateOption option);
	}
	public interface IEnumerableChangedProperties {
		IList<string> ChangedProperties { get; }
	}
}
