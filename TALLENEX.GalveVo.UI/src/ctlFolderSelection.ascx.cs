/*
 * Folder and file picker shown inside a popup. A DevExpress tree list in virtual mode loads the
 * server's drives, subfolders and optionally files on demand. Each node carries a display name, an
 * icon and a "drive" value: the path in UNC form where a mapped drive allows it. The keys are
 * session-stable GUIDs. The node-key-to-path table is sent to the browser, where focusing a node
 * copies that path into a text box. The Use Path button then writes it into the parent page's
 * button edit and hides the parent popup. The public properties must be set before OnLoad, because
 * OnLoad bakes them into client properties and scripts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.UI;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxCallbackPanel;
using DevExpress.Web.ASPxHiddenField;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxTreeList;


namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// The folder tree reflects the web server's file system, not the browser's.
    /// </summary>
    public class ctlFolderSelection : BaseControl
    {
        /// <summary>
        /// Client-side names and options. OnLoad replaces the three instance names with defaults
        /// when they are empty.
        /// </summary>
        private string _parentButtonEditClientId;
        private string _parentPopupClientInstanceName;
        private bool _displayFiles;
        private string _fileExtentionFilter;
        private string _selectedFolderClientInstanceName;
        private string _usePathButtonClientInstanceName;
        private string _closeButtonClientInstanceName;
        /// <summary>
        /// Both buttons are visible unless a host turns them off.
        /// </summary>
        private bool _okCancelButtonVisible = true;

        protected ASPxHiddenField hidControls;
        protected ASPxCallbackPanel cbpFolder;
        protected ASPxTextBox txtSelectedFolder;
        protected ASPxTreeList treeList;
        protected ASPxButton btnUsePath;
        protected ASPxButton btnClose;

        #region Properties
        /// <summary>
        /// Like the other properties, the setter only stores the value. A change after OnLoad has
        /// no effect on the client until the next load.
        /// </summary>
        public string ParentButtonEditClientId
        {
            get { return _parentButtonEditClientId; }
            set 
            {
                if (_parentButtonEditClientId == value) return;
                _parentButtonEditClientId = value;
            }
        }

        public string ParentPopupClientInstanceName
        {
            get { return _parentPopupClientInstanceName; }
            set 
            {
                if (_parentPopupClientInstanceName == value) return;
                _parentPopupClientInstanceName = value;
            }
        }

        public bool DisplayFiles
        {
            get { return _displayFiles; }
            set 
            {
                if (_displayFiles == value) return;
                _displayFiles = value; 
            }
        }

        public string FileExtentionFilter
        {
            get { return _fileExtentionFilter; }
            set 
            {
                if (_fileExtentionFilter == value) return;
                _fileExtentionFilter = value; 
            }
        }

        public string SelectedFolderClientInstanceName
        {
            get { return _selectedFolderClientInstanceName; }
            set 
            {
                if (_selectedFolderClientInstanceName == value) return;
                _selectedFolderClientInstanceName = value; 
            }
        }

        public string UsePathButtonClientInstanceName
        {
            get { return _usePathButtonClientInstanceName; }
            set 
            {
                if (_usePathButtonClientInstanceName == value) return;
                _usePathButtonClientInstanceName = value; 
            }
        }

        public string CloseButtonClientInstanceName
        {
            get { return _closeButtonClientInstanceName; }
            set 
            {
                if (_closeButtonClientInstanceName == value) return;
                _closeButtonClientInstanceName = value;
            }
        }

        public bool OkCancelButtonVisible
        {
            get { return _okCancelButtonVisible; }
            set
            {
                if (_okCancelButtonVisible == value) return;
                _okCancelButtonVisible = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// Order matters here. Each ClientInstanceName is assigned before it is copied into a JS
        /// property and before the click and focus scripts embed it, so the scripts always refer to
        /// the names actually rendered.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Add-or-update keeps this safe when the dictionary already holds the key, for example
            // on a later load of the same control instance.
            if (btnClose.JSProperties.ContainsKey("cpPopupName"))
            {
                btnClose.JSProperties["cpPopupName"] = _parentPopupClientInstanceName;
            }
            else
            {
                btnClose.JSProperties.Add("cpPopupName", _parentPopupClientInstanceName);
            }

            if (btnUsePath.JSProperties.ContainsKey("cpBtnEdit"))
            {
                btnUsePath.JSProperties["cpBtnEdit"] = _parentButtonEditClientId;
            }
            else
            {
                btnUsePath.JSProperties.Add("cpBtnEdit", _parentButtonEditClientId);
            }

            // Default client names apply only when the host gave none. Two pickers on one page
            // would then share the names "btnClose", "btnUsePath" and "txtSelectedFolder".
            if (String.IsNullOrEmpty(_closeButtonClientInstanceName))
            {
                _closeButtonClientInstanceName = "btnClose";
            }

            btnClose.ClientInstanceName = _closeButtonClientInstanceName;

            // The Use Path button carries the close button, its own and the text box's client
            // names, plus the parent edit id, as cp properties for client code.
            if (btnUsePath.JSProperties.ContainsKey("cpCloseButton"))
            {
                btnUsePath.JSProperties["cpCloseButton"] = btnClose.ClientInstanceName;
            }
            else
            {
                btnUsePath.JSProperties.Add("cpCloseButton", btnClose.ClientInstanceName);
            }

            if (String.IsNullOrEmpty(_usePathButtonClientInstanceName))
            {
                _usePathButtonClientInstanceName = "btnUsePath";
            }

            btnUsePath.ClientInstanceName = _usePathButtonClientInstanceName;

            if (btnUsePath.JSProperties.ContainsKey("cpUsePathButton"))
            {
                btnUsePath.JSProperties["cpUsePathButton"] = btnUsePath.ClientInstanceName;
            }
            else
            {
                btnUsePath.JSProperties.Add("cpUsePathButton", btnUsePath.ClientInstanceName);
            }

            // The text box name is needed both here and in both generated scripts below.
            if (String.IsNullOrEmpty(_selectedFolderClientInstanceName))
            {
                _selectedFolderClientInstanceName = "txtSelectedFolder";
            }

            txtSelectedFolder.ClientInstanceName = _selectedFolderClientInstanceName;
            if (btnUsePath.JSProperties.ContainsKey("cpSelectedFolder"))
            {
                btnUsePath.JSProperties["cpSelectedFolder"] = txtSelectedFolder.ClientInstanceName;
            }
            else
            {
                btnUsePath.JSProperties.Add("cpSelectedFolder", txtSelectedFolder.ClientInstanceName);
            }

            // The display-files flag and the extension filter travel with the text box to the
            // client.
            if (txtSelectedFolder.JSProperties.ContainsKey("cpDisplayFiles"))
            {
                txtSelectedFolder.JSProperties["cpDisplayFiles"] = _displayFiles;
            }
            else
            {
                txtSelectedFolder.JSProperties.Add("cpDisplayFiles", _displayFiles);
            }

            if (txtSelectedFolder.JSProperties.ContainsKey("cpFileExtentionFilter"))
            {
                txtSelectedFolder.JSProperties["cpFileExtentionFilter"] = _fileExtentionFilter;
            }
            else
            {
                txtSelectedFolder.JSProperties.Add("cpFileExtentionFilter", _fileExtentionFilter);
            }

            // When a node gets focus, its key is looked up in cpNodeDrive, which
            // treeList_CustomJSProperties fills, and the mapped path is put into the text box.
            treeList.ClientSideEvents.FocusedNodeChanged = string.Format("function(s, e) {{ var key = s.GetFocusedNodeKey(); var value = s.cpNodeDrive[key]; {0}.SetText(value); }}", txtSelectedFolder.ClientInstanceName);
            // Copies the path to the parent window's button edit and hides the parent popup. This
            // happens only when a parent edit id was given and the text box reports isValid as
            // true; otherwise the click does nothing.
            btnUsePath.ClientSideEvents.Click = @"function(s, e) {
                                                    
                                                    if (s.cpBtnEdit && s.cpBtnEdit != '' && " + _selectedFolderClientInstanceName + @".isValid == true) {
                                                        window.parent." + _parentButtonEditClientId + @".SetText(" + _selectedFolderClientInstanceName + @".GetText());;
                                                        window.parent." + _parentPopupClientInstanceName + @".Hide();
                                                    } }";
            // One flag controls both buttons, so they are always shown or hidden together.
            btnClose.Visible = _okCancelButtonVisible;
            btnUsePath.Visible = _okCancelButtonVisible;
        }

        /// <summary>
        /// Returns the server-side text box value normalised by GetProperPath, so folders end with
        /// a backslash.
        /// </summary>
        public string GetSelectedFolderLocation()
        {
            return GetProperPath(txtSelectedFolder.Text);
        }

        #region TreeList's events handlers implementation
        /// <summary>
        /// Virtual mode: called once per expanded node. A null NodeObject means the root level.
        /// </summary>
        protected void treeList_VirtualModeCreateChildren(object sender, TreeListVirtualModeCreateChildrenEventArgs e)
        {
            List<string> paths = new List<string>();

            // The top level lists the logical drives, such as "C:\", each exactly three characters
            // long.
            if (e.NodeObject == null)
            {
                string[] drives = System.IO.Directory.GetLogicalDrives();
                foreach (string drive in drives)
                    paths.Add(drive);

            }
            else
            {
                // A file node, or a folder that has disappeared, gets no children.
                string path = e.NodeObject.ToString();
                if (System.IO.Directory.Exists(path))
                {
                    try
                    {
                        string[] subDirs = System.IO.Directory.GetDirectories(path);
                        foreach (string subDir in subDirs)
                            paths.Add(subDir);
                        // Subfolders come before files. Files are added only when DisplayFiles is
                        // on and the name passes IsSystemName.
                        if(DisplayFiles)
                        {
                            string[] subFiles = System.IO.Directory.GetFiles(path);
                            foreach(string subFile in subFiles)
                                if(IsSystemName(subFile))
                                    paths.Add(subFile);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }

                }
            }
            // If access is denied while listing subfolders, the node shows no children. If access
            // is denied while listing files, the subfolders already gathered are still shown.
            e.Children = paths;
        }

        /// <summary>
        /// Called for every path returned above. It sets the node's key, leaf state and the "name",
        /// "drive" and "ImageURL" values the tree binds to.
        /// </summary>
        protected void treeList_VirtualModeNodeCreating(object sender, TreeListVirtualModeNodeCreatingEventArgs e)
        {
            string path = e.NodeObject.ToString();
            // A GUID is used as key rather than the path itself. The session map gives the same
            // path the same key on every callback.
            e.NodeKeyValue = GetNodeGuid(path);
            
            // Paths longer than three characters are folders or files. Three-character paths are
            // drive roots, handled in the else branch.
            if (path.Length > 3)
            {
                e.IsLeaf = !System.IO.Directory.Exists(path);
                e.SetNodeValue("name", PopFileName(path));
                if (!e.IsLeaf)
                {
                    // Folders get a trailing backslash; files do not.
                    e.SetNodeValue("drive", UncPath.GetUncPath(path) + @"\");
                    e.SetNodeValue("ImageURL", "images/folder_closed.png");
                }
                else
                {
                    e.SetNodeValue("drive", UncPath.GetUncPath(path));
                    e.SetNodeValue("ImageURL", "images/fileImage.png");
                }
            }
            else
            {
                e.IsLeaf = !System.IO.Directory.Exists(path);
                // A mapped drive such as "Z:\" resolves to its share, so the name reads like
                // "\\host\share (Z:\)". A local drive shows only "C:\".
                if (UncPath.GetUncPath(path) != path)
                {
                    e.SetNodeValue("name", UncPath.GetUncPath(path) + @" (" + PopFileName(path) + @")");
                }
                else
                    e.SetNodeValue("name", PopFileName(path));
                // A root that cannot be read, such as a drive without media, is a leaf. Its
                // "drive" value is an error text, and that text is what lands in the text box if
                // the node is focused.
                var info = new DirectoryInfo(path);
                if (info.Exists)
                {
                    e.SetNodeValue("drive", UncPath.GetUncPath(path));
                    e.SetNodeValue("ImageURL", "images/folder_closed.png");
                }
                else
                {
                    e.SetNodeValue("ImageURL", "images/folder_closed.png");
                    e.SetNodeValue("drive", "Drive Failed to Load: " + path);  
                }
            }
        }
        #endregion TreeList's events handlers implementation

        #region Utility
        /// <summary>
        /// Example: "C:\data" becomes "C:\data\", while "C:\data\" and a root "C:\" stay as they
        /// are. Null or empty input is returned unchanged.
        /// </summary>
        private static string GetProperPath(string path)
        {
            if (String.IsNullOrEmpty(path) || path.Length == 3) return path;
            return path[path.Length - 1] == '\\' ? path : path + '\\';
        }

        /// <summary>
        /// The first request for a path creates its GUID. Later requests in the same session return
        /// the stored one. Matching is case-sensitive.
        /// </summary>
        private Guid GetNodeGuid(string path)
        {
            if (!Map.ContainsKey(path))
                Map[path] = Guid.NewGuid();
            return Map[path];
        }

        /// <summary>
        /// Lazily created per session and shared by every instance of this control in that session.
        /// It grows by one entry per distinct path shown.
        /// </summary>
        private Dictionary<string, Guid> Map
        {
            get
            {
                if (Session["DX_PATH_GUID_MAP"] == null)
                    Session["DX_PATH_GUID_MAP"] = new Dictionary<string, Guid>();
                return Session["DX_PATH_GUID_MAP"] as Dictionary<string, Guid>;
            }
        }

        /// <summary>
        /// Returns the text after the last backslash. For example, "C:\data\in.txt" gives "in.txt".
        /// Paths under four characters, such as drive roots, are returned whole.
        /// </summary>
        private static string PopFileName(string path)
        {
            var result = path;
            if (path.Length >= 4)
                result = path.Substring(1 + path.LastIndexOf(@"\"));
            return result;
        }

        /// <summary>
        /// Decides whether a file is listed. An empty filter accepts every file.
        /// </summary>
        private bool IsSystemName(string name)
        {
            if (String.IsNullOrEmpty(_fileExtentionFilter)) return true;
            // The filter is a '|'-separated list of endings. With ".xml|.csv", "Data.XML" is
            // lowercased to "data.xml" and matches ".xml".
            var filters = _fileExtentionFilter.Split('|');
            name = PopFileName(name).ToLower();
            return filters.Any(ext => name.EndsWith(ext));
        }
        #endregion Utility

        /// <summary>
        /// Builds the key-to-"drive" table read by the focus script in OnLoad. It is rebuilt on
        /// every render.
        /// </summary>
        protected void treeList_CustomJSProperties(object sender, TreeListCustomJSPropertiesEventArgs e)
        {
            var drives = new Hashtable();
            // Only visible nodes are included, which covers every node the user can focus.
            foreach (var node in treeList.GetVisibleNodes())  
                drives[node.Key] = node["drive"];
            e.Properties["cpNodeDrive"] = drives;
        }


    }
}
