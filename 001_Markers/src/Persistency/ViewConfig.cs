/*
 * Data object holding the view configuration: default settings, workbook and strategy group
 * adapters and the active workbook id, each marked for serialization. The constructor starts the
 * lists and the layout wrapper empty and leaves the default settings adapter and the active
 * workbook id null.
 */
using System.Collections.Generic;
using Markers.View.Charting.UserControls;
using Markers.ViewModel;
using Markers.Model.Infrastructure;
using Markers.View.Charting.Compatibility;

namespace Markers.Persistency
{
    public class ViewConfig : DataObject
    {
        /// <summary>
        /// Has no SerializationTarget attribute; CloudDataStorage fills it from the separate view
        /// entry after the view model is deserialized.
        /// </summary>
        public LayoutWrapper ViewContent { get; set; }
        [SerializationTarget]
        public DefaultSettings.PersistencyAdapter DefaultSettingsAdapter { get; set; }
        [SerializationTarget]
        public List<WorksheetViewModel.PersistencyAdapter> WorkbookAdapters { get; set; }
        [SerializationTarget]
        public string ActiveWorkbookPersistencyId { get; set; }
        [SerializationTarget]
        public List<StrategyTreeItemGroup.PersistencyAdapter> StrategyGroups { get; set; }

        public ViewConfig() : base() 
        {
            WorkbookAdapters = new List<WorksheetViewModel.PersistencyAdapter>();
            ViewContent = new LayoutWrapper();
            StrategyGroups = new List<StrategyTreeItemGroup.PersistencyAdapter>();
        }
    }
}
