/*
 * Lists the signals and virtual channels of the model's active layers in two filterable trees,
 * hosted in a dockable AvalonDock pane. The constructor subscribes to ActiveLayerInfo changes, so
 * both trees are rebuilt whenever the layer collection changes. The filter box text is reapplied
 * after every rebuild. Setting HostWindow links the pane's hide and close events to the model's
 * NewSignalExplorers list, where this explorer is found by ContentID and removed. Close detaches
 * from the model and marks the layout as changed.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ALDAVEL.custom_Controls;
using ALDAVEL.Custom_Windows;
using Xceed.Wpf.AvalonDock.Layout;

namespace ALDAVEL.UserControls
{
	public partial class NewSignalExplorer
		: UserControl, INotifyPropertyChanged
	{
        #region Fields and Properties
        private readonly Model Model;
		/// <summary>
		/// Used to find this explorer in Model.NewSignalExplorers; the ContentID of every entry
		/// checked must be non-null when the host pane hides or closes, or the comparison throws.
		/// </summary>
		public string ContentID; //must be set from external
		
		//dependencies
		public LayoutAnchorable m_HostWindow;
		public LayoutAnchorable HostWindow
		{
			get => m_HostWindow;
			// Each assignment of a non-null pane adds another pair of handlers; a null value only
			// clears the field.
			set
			{
				m_HostWindow = value;
				if (value != null)
				{
					// Hiding removes the entry but keeps the model subscription, unlike Closing
					// below, which also calls Close.
					HostWindow.Hiding += (s, e) =>
					{
						// Only the first entry with a matching ContentID is removed, and then the
						// loop returns.
						for (int i = 0; i < Model.NewSignalExplorers.Count; i++)
						{
							if (Model.NewSignalExplorers[i].ContentID.Equals(ContentID))
							{
								Model.NewSignalExplorers.RemoveAt(i);
								GC.Collect();
								return;
							}
						}
					};
					HostWindow.Closing += (s, e) =>
					{
						for (int i = 0; i < Model.NewSignalExplorers.Count; i++)
						{
							if (Model.NewSignalExplorers[i].ContentID.Equals(ContentID))
							{
								Model.NewSignalExplorers.RemoveAt(i);
								Close();
								return;
							}
						}
					};
				}
			}
		}

		/// <summary>
		/// Initialized with an empty handler so the event is never null.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = (a, c) => { };
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
        #endregion

        #region Constructor
        // default title
        public string Title = "Signal Explorer";
        public NewSignalExplorer(Model m)
		{
			InitializeComponent();

			//dependency injections
			Model = m;

			//link user control itself
			DataContext = this;

			Signal_Filter_Box.TextChanged += (s, e) => { FilterLists(); };

			Model.ActiveLayerInfo.CollectionChanged += ModelActiveLayerInfoChanged;
			RefreshLists();
		}
		#endregion

		#region Event Handling
		private void ModelActiveLayerInfoChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RefreshLists();
		}
		#endregion

		#region Signaltree related
		private void FilterLists()
		{
			SignalTree.FilterList(Signal_Filter_Box.Text);
			ChannelTree.FilterList(Signal_Filter_Box.Text);
		}
		public void RefreshSignals()
		{
			try
			{
				SignalTree.ClearList();
				// Layers still loading a file are skipped, so a half-filled definition list is not
				// read; virtual channels are left to RefreshChannels.
				for (int i = 0; i < Model.ActiveLayerInfo.Count; ++i)
				{
					LayerInfo Layerview = Model.ActiveLayerInfo[i];
					if (Layerview.BusyLoadingFile) continue;
					foreach (Objects.SignalDefinition SDefinition in Model.ActiveLayerInfo[i].SignalDefinitions)
					{
						if (!SDefinition.IsVirtualChannel) SignalTree.AddSignalDefinition(SDefinition);
					}
				}
			}
			catch (Exception err)
			{
                new CustomMessageBox("ERROR in RefreshSignals", MessageBoxImage.Error) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
                Controller.LogError("ERROR in NewSignalExplorer - RefreshSignals:\n" + err.Message);
			}
			// Runs after the try block so the current filter applies even when the rebuild failed
			// partway.
			SignalTree.FilterList(Signal_Filter_Box.Text);
        }
		public void RefreshChannels()
		{
			try
			{
				ChannelTree.ClearList();
				// A virtual channel is listed once if at least one active layer holds any of its
				// sources. For example, sources only in layer 2 with layers 1 and 2 active give
				// one entry; with no active layers nothing is listed.
				foreach (VCDefinition vcDef in Model.VirtualChannel_Definitions)
				{
					bool pass = false;
					foreach (LayerInfo Layer in Model.ActiveLayerInfo)
					{
						if (vcDef.hasSourcesInLayer(Layer.Number))
						{
							pass = true;
							break;
						}
					}
					if (pass)
					{
						// A bare definition carrying only the name and the virtual flag is enough
						// for the tree entry.
						Objects.SignalDefinition def = new Objects.SignalDefinition();
						def.Name = vcDef.Name;
						def.IsVirtualChannel = true;
						ChannelTree.AddSignalDefinition(def);
					}
				}
			}
			catch (Exception err)
			{
				new CustomMessageBox("ERROR in RefreshChannels", MessageBoxImage.Error) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
				Controller.LogError("ERROR in NewSignalExplorer - RefreshChannels:\n" + err.Message);
			}
			ChannelTree.FilterList(Signal_Filter_Box.Text);
		}
		public void RefreshLists()
		{
			// The inner methods catch errors from their own try blocks; this catch covers what
			// escapes them, such as the filter calls that follow those blocks.
			try
			{
				RefreshSignals();
				RefreshChannels();
			}
			catch (Exception err)
			{
				new CustomMessageBox("ERROR in RefreshLists", MessageBoxImage.Error) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
				Controller.LogError("ERROR in NewSignalExplorer - RefreshLists:\n" + err.Message);
			}
		}
        #endregion

        #region Closing
        public void Close()
        {
            // Unsubscribing stops model changes from rebuilding the trees of a closed explorer;
            // the flag marks the model's layout as changed.
            Model.ActiveLayerInfo.CollectionChanged -= ModelActiveLayerInfoChanged;
            Model.hasLayoutChanged = true;
        }
        #endregion
    }
}
