/*
 * Manages one vendor CAN interface (PEAK or KVASER) and the signal definitions read from DBC
 * files. CANLoadAPI builds the vendor object for SelectedAPI. Assigning it to CAN_Interface hooks
 * its UpdateSignals event, which this class raises again as its own UpdateSignals event. Most
 * other calls cast CAN_Interface according to LoadedAPI. The expected order is CANLoadAPI, then
 * InitializeBasicComponents to attach the timer tick, then InitializeConnection, which starts a
 * 100 ms DispatcherTimer that polls the vendor Update; CloseConnection stops it. DBC paths are
 * gathered in DBC_Files and parsed into m_DbcMsgList and m_MeasList, and LogTrace writes the
 * interface's trace lines to a text file.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Peak.Can.Basic;
using ALDAVEL.LIVE_Data;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Custom_Windows;


namespace ALDAVEL.LIVE_Data
{
  /// <summary>
  /// PropertyChanged fires for ERROR_Counter, ERROR_LVL, LiveData_Record_Timestamp, Reading,
  /// SelectedAPI and LoadedAPI under their own names, but for selectedHWInterface under the name
  /// "Interface", so bindings must listen for that name.
  /// </summary>
  public class CAN_Manager : INotifyPropertyChanged
  {

    /// <summary>
    /// AddDBCs skips a path only when that exact string is already listed, so the same file under
    /// different casing or a relative form is added twice.
    /// </summary>
    private List<string> _DBC_Files = new List<string>();
    public List<string> DBC_Files
    {
      get { return _DBC_Files; }
      // Only swaps the reference and raises no notification; the list itself is changed in place
      // by AddDBCs.
      private set
      {
        if(_DBC_Files == value)
          return;
        _DBC_Files = value;
      }
    }
    /// <summary>
    /// Public field behind CAN_Interface; writing it directly skips the setter, so no UpdateSignals
    /// subscription is made.
    /// </summary>
    public object m_CAN_Interface = null;

    public string Status = "";

    /// <summary>
    /// Changed only inside InitializeConnection and CloseConnection, and without PropertyChanged,
    /// so bindings to isConnected do not refresh on their own.
    /// </summary>
    private bool m_isConnected = false;
    public bool isConnected
    {
      get { return m_isConnected; }

    }

    /// <summary>
    /// Public backing field; writing it directly bypasses the change notification the property
    /// raises.
    /// </summary>
    public int m_ERROR_Counter = 0;
    public int ERROR_Counter
    {
      get { return m_ERROR_Counter; }
      set
      {
        if (m_ERROR_Counter == value)
          return;

        m_ERROR_Counter = value;
        NotifyPropertyChanged("ERROR_Counter");
      }
    }

    /// <summary>
    /// Starts at 4; as with m_ERROR_Counter, direct writes raise no notification.
    /// </summary>
    public int m_ERROR_LVL = 4;
    public int ERROR_LVL
    {
      get { return m_ERROR_LVL; }
      set
      {
        if(m_ERROR_LVL == value)
          return;

        m_ERROR_LVL = value;
        NotifyPropertyChanged("ERROR_LVL");
      }
    }

    /// <summary>
    /// The constructor overwrites this with the time of day at creation.
    /// </summary>
    private TimeSpan m_LiveData_Record_Timestamp = new TimeSpan();
    public TimeSpan LiveData_Record_Timestamp
    {
      get { return m_LiveData_Record_Timestamp; }
      set
      {
        if(m_LiveData_Record_Timestamp == value)
          return;

        m_LiveData_Record_Timestamp = value;
        NotifyPropertyChanged("LiveData_Record_Timestamp");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The null check covers the case where nothing has subscribed yet.
    /// </summary>
    public void NotifyPropertyChanged(string propertyName)
    {

      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

    }

    private Model m_Model;
    public Model Model
    {
      get { return m_Model; }
    }

    public event UpdateSignalsHandler UpdateSignals;

    /// <summary>
    /// Both lists are replaced wholesale by SetDBC and UpdateDBCs, so GetSignalNames and
    /// GetDBCSignalIDs see only the latest parse.
    /// </summary>
    public List<DbcMsgModel> m_DbcMsgList = new List<DbcMsgModel>();
    public List<Measurement> m_MeasList = new List<Measurement>();

    /// <summary>
    /// A DispatcherTimer runs Tick on the dispatcher of the thread that created it, so vendor
    /// polling runs on that thread.
    /// </summary>
    private DispatcherTimer UpdateTimer = new DispatcherTimer();
    /// <summary>
    /// Kept so the same delegate instance can be removed with -= before a new handler is attached.
    /// </summary>
    private EventHandler m_TickHandler;
    private bool m_Reading = false;
    public bool Reading
    {
      get { return m_Reading; }
      set
      {
        if(m_Reading == value)
          return;

        m_Reading = value;
        NotifyPropertyChanged("Reading");
      }
    }

    public bool m_IsFD = false;

    /// <summary>
    /// Index 0 is a prompt string, not an API name; the other entries are the enum names PEAK and
    /// KVASER.
    /// </summary>
    public List<string> VendorAPIList = new List<string>() {"Select a CAN API", VendorAPI.PEAK.ToString(), VendorAPI.KVASER.ToString()};
    /// <summary>
    /// SelectedAPI is the user's choice; LoadedAPI is the API actually instantiated by CANLoadAPI
    /// and drives the dispatch in most methods.
    /// </summary>
    private VendorAPI m_SelectedAPI;
    private VendorAPI m_LoadedAPI;

    private SelectedItem m_selectedHWInterface = new SelectedItem();
    public SelectedItem selectedBaudRate = new SelectedItem();

    public CAN_Manager(Model model)
    {
      this.m_Model = model;

      this.LiveData_Record_Timestamp = DateTime.Now.TimeOfDay;
    }

    /// <summary>
    /// Keeps the list reference received from the vendor layer; no copy is made, so handlers see
    /// the same list object.
    /// </summary>
    public class UpdateSignalsEventArgs : EventArgs
    {
      private List<BasicSignalContainer> m_Signals;
      public UpdateSignalsEventArgs(List<BasicSignalContainer> ToUpdate)
      {
        this.m_Signals = ToUpdate;
      }
      public List<BasicSignalContainer> Signals { get { return m_Signals; } }
    }

    public delegate void UpdateSignalsHandler(object source, UpdateSignalsEventArgs e);

    /// <summary>
    /// CAN_Interface must be non-null. The exact-type GetType check drops the message silently when
    /// a different interface type is loaded.
    /// </summary>
    public void SendMessage_PCAN(TPCANMsg message)
    {
      if (CAN_Interface.GetType() == typeof(PCANBasic_Interface))
      {
        PCANBasic_Interface pCANInterface = CAN_Interface as PCANBasic_Interface;
        pCANInterface.SendMessage(message);
      }
    }

    public void SendMessage_KVaser(KVaser_interface.KVaserCanMsg message)
    {
      if (CAN_Interface.GetType() == typeof(KVaser_interface))
      {
        KVaser_interface KVaserinterface = CAN_Interface as KVaser_interface;
        KVaserinterface.SendMessage(message);
      }
    }

    /// <summary>
    /// Parses a single file, independent of DBC_Files, and rebuilds both lists from it.
    /// </summary>
    public void SetDBC(string path)
    {
      m_DbcMsgList = DbcMessageExtractDataService.ReadFile(path);
      m_MeasList = PopulateMeasurementsList(m_DbcMsgList);
    }
    /// <summary>
    /// Only registers paths; nothing is parsed until UpdateDBCs runs.
    /// </summary>
    public void AddDBCs(List<FileInfo> Infos)
    {
      foreach (FileInfo Info in Infos)
      {
        if(DBC_Files.Contains(Info.FullName))
          continue;

        DBC_Files.Add(Info.FullName);
      }
    }
    public void AddDBCs(List<string> Paths)
    {
      foreach(string path in Paths)
      {
        if(DBC_Files.Contains(path))
          continue;

        DBC_Files.Add(path);
      }
    }

    public List<string> GetDBCs()
    {
      return DBC_Files;
    }

    /// <summary>
    /// Parses every registered file in list order and concatenates the results, so files with 3 and
    /// 5 messages give 8 messages, duplicates included.
    /// </summary>
    public void UpdateDBCs()
    {
      List<DbcMsgModel> AllDbcMsgList = new List<DbcMsgModel>();
      foreach(string file in DBC_Files)
      {
        AllDbcMsgList.AddRange(DbcMessageExtractDataService.ReadFile(file));
      }

      m_DbcMsgList = AllDbcMsgList;
      m_MeasList = PopulateMeasurementsList(m_DbcMsgList);
    }

    /// <summary>
    /// Turns only signals of type Meas into Measurements; other signal types are skipped. Each Meas
    /// signal must have at least one description entry, since entry [0] is read.
    /// </summary>
    public List<Measurement> PopulateMeasurementsList(List<DbcMsgModel> msglist)
    {
      List<Measurement> MeasurementList = new List<Measurement>();
      foreach (DbcMsgModel msg in msglist)
      {
        foreach (DbcSignalModel signal in msg.DbcMsgSignalList)
        {
          Measurement measurement = new Measurement();

          if (signal.DbcSignalVarType == DbcSignalModel.VarType.Meas)
          {
            // The comparison is exact apart from case, so "PLOT" marks the signal for plotting but
            // "plotting" does not.
            if (string.Compare(signal.DbcSignalDescription[0], "plot", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
              measurement.IsToPlot = true;
            }
            else
            {
              measurement.IsToPlot = false;
            }

            measurement.Name = signal.DbcSignalName;
            measurement.Value = 0;
            measurement.IsPlotted = false;
            measurement.Minimum = signal.DbcSignalMin;
            measurement.Maximum = signal.DbcSignalMax;
            measurement.Unit = signal.DbcSignalUnit;
            // The ID is stored as a decimal string; MessageHexID parses it back, so CAN ID 10
            // gives "10" and then "0Ah", and 256 gives "100h".
            measurement.MessageID = signal.DbcSignalCanId.ToString() ?? "";

            MeasurementList.Add(measurement);
          }
        }
      }
      return MeasurementList;
    }

    public List<string> GetSignalNames()
    {
      List<string> NameList = new List<string>();
      foreach (Measurement meas in m_MeasList)
        NameList.Add(meas.Name);

      return NameList;
    }

    public List<string> GetDBCSignalIDs()
    {
      List<string> MessageIDList = new List<string>();
      // Produces "hexID#Name", for example "0Ah#Speed". When MessageID does not parse as an int,
      // MessageHexID is null and the entry becomes "#Speed".
      foreach (Measurement meas in m_MeasList)
        MessageIDList.Add(meas.MessageHexID + "#" + meas.Name);

      return MessageIDList;
    }

    /// <summary>
    /// With no interface it returns before attaching a tick handler. A failed vendor Initialize is
    /// only logged, and the handler is still attached afterwards.
    /// </summary>
    public void InitializeBasicComponents()
    {
      if(CAN_Interface == null)
        return;
  
      try
      {
        switch (LoadedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            (CAN_Interface as PCANBasic_Interface).Initialize();
            break;
          case VendorAPI.KVASER:
            (CAN_Interface as KVaser_interface).Initialize();
            break;
          default:
            break;
        }
      }
      catch (Exception e)
      {
        Controller.LogError("ERROR in CAN_Manager.InitializeBasicComponents \n" + e.Message);
      }
     
      
      //Handler for updating the data; each call replaces the previous one
      UpdateTimer.Tick -= m_TickHandler;
      // LoadedAPI is read on every tick rather than captured here, so after CANUnloadAPI sets NONE
      // the ticks do nothing.
      m_TickHandler = new EventHandler((object s, EventArgs e) =>
      {
        if (CAN_Interface == null) return;

        try
        {
          switch (LoadedAPI)
          {
            case VendorAPI.NONE:
              break;
            case VendorAPI.PEAK:
              (CAN_Interface as PCANBasic_Interface).Update(s, e);
              break;
            case VendorAPI.KVASER:
              (CAN_Interface as KVaser_interface).Update(s, e);
              break;
            default:
              break;
          }
        }
        catch (Exception ex)
        {
          Controller.LogError("ERROR in CAN_Manager.UpdateTimer.Tick \n" + ex.Message);
        }
      });
      UpdateTimer.Tick += m_TickHandler;
    }

    /// <summary>
    /// The (sender, EventArgs) signature lets this be wired straight to UI events; both arguments
    /// are ignored. Reading is set before the attempt and rolled back in the catch.
    /// </summary>
    public void InitializeConnection(object sender, EventArgs e)
    {
      if (CAN_Interface == null) return;


      Reading = true;
      try
      {
        switch (LoadedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            (CAN_Interface as PCANBasic_Interface).InitializeConnection();
            break;
          case VendorAPI.KVASER:
            (CAN_Interface as KVaser_interface).InitializeConnection(null, null);
            break;
          default:
            break;
        }
      
        // 100 ms gives about ten polls per second. With LoadedAPI NONE the timer still starts and
        // the manager counts as connected.
        UpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
        UpdateTimer.Start();
        m_isConnected = true;
      }
      catch (Exception ex)
      {
        Controller.LogError("ERROR in CAN_Manager.InitializeConnection \n" + ex.Message);
        m_isConnected = false;
        Reading = false;
      }
     
    }

    /// <summary>
    /// The timer stops before Uninitialize so no tick polls a closing device. There is no catch
    /// here, so an exception from Uninitialize propagates and leaves Reading and isConnected
    /// unchanged.
    /// </summary>
    public void CloseConnection()
    {
      if (CAN_Interface == null)
        return;

      UpdateTimer.Stop();

      switch (LoadedAPI)
      {
        case VendorAPI.NONE:
          break;
        case VendorAPI.PEAK:
          (CAN_Interface as PCANBasic_Interface).Uninitialize();
          break;
        case VendorAPI.KVASER:
          (CAN_Interface as KVaser_interface).Uninitialize();
          break;
        default:
          break;
      }

      Reading = false;
      m_isConnected = false;
     
    }

    /// <summary>
    /// Repackages the PEAK event arguments into this class's own type. Unlike UpdateKVAser,
    /// exceptions from the raise reach the caller.
    /// </summary>
    public void Update(object sender, PCANBasic_Interface.UpdateSignalsEventArgs args)
    {
      UpdateSignals(this, new UpdateSignalsEventArgs(args.Signals));
    }

    public void UpdateKVAser(object sender, KVaser_interface.UpdateSignalsEventArgs args)
    {
      // An exception thrown while raising the event, including one from a handler, is logged here
      // instead of reaching the KVASER layer.
      try
      {
        UpdateSignals(this, new UpdateSignalsEventArgs(args.Signals));
      }
      catch (Exception e)
      {
        Controller.LogError("ERROR in CAN_Manager. UpdateKVaser\n" + e.Message);
      }
    }

    /// <summary>
    /// The setter switches on SelectedAPI, not LoadedAPI, because CANLoadAPI assigns CAN_Interface
    /// before it sets LoadedAPI.
    /// </summary>
    public object CAN_Interface
    {
      get
      {
        return m_CAN_Interface;
      }
      set
      {
        // Assigning the same object again returns early, which avoids a second subscription to its
        // event.
        if (m_CAN_Interface == value)
          return;

        m_CAN_Interface = value;

        try
        {
          switch (SelectedAPI)
          {
            case VendorAPI.NONE:
              break;
            case VendorAPI.PEAK:
              (value as PCANBasic_Interface).UpdateSignals += new PCANBasic_Interface.UpdateSignalsHandler(Update);
              break;
            case VendorAPI.KVASER:
              (value as KVaser_interface).UpdateSignals += new KVaser_interface.UpdateSignalsHandler(UpdateKVAser);
              break;
            default:
              break;
          }
        }
        catch (Exception e)
        {
          Controller.LogError("ERROR in set CAN_Manager.CAN_Interface \n" + e.Message);
        }

      }
    }
    public VendorAPI SelectedAPI
    {
      get { return m_SelectedAPI; }
      set
      {
        if (m_SelectedAPI != value)
        {
          m_SelectedAPI = value;
          NotifyPropertyChanged("SelectedAPI");
        }
      }
    }

    public VendorAPI LoadedAPI
    {
      get { return m_LoadedAPI; }
      set
      {
        if (m_LoadedAPI != value)
        {
          m_LoadedAPI = value;
          NotifyPropertyChanged("LoadedAPI");
        }
      }
    }

    public SelectedItem selectedHWInterface
    {
      get { return m_selectedHWInterface; }
      set
      {
        if (value != m_selectedHWInterface)
        {
          m_selectedHWInterface = value;
          NotifyPropertyChanged("Interface");
        }
      }
    }

    /// <summary>
    /// Only KVASER has a library to unload; for PEAK nothing happens beyond resetting LoadedAPI.
    /// CAN_Interface keeps its object, and if UnloadLibrary throws, LoadedAPI is not reset.
    /// </summary>
    public void CANUnloadAPI()
    {
      try
      {
        switch (LoadedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            break;
          case VendorAPI.KVASER:
            if(CAN_Interface != null && CAN_Interface is KVaser_interface)
              (CAN_Interface as KVaser_interface).UnloadLibrary();
            break;
          default:
            break;
        }

        LoadedAPI = VendorAPI.NONE;
      }
      catch (Exception ex)
      {
        Controller.LogError("ERROR in CAN_Manager.CANUnloadAPI \n" + ex.Message);
      }
    }

    /// <summary>
    /// Nothing is done here for a previously loaded API; only the interface for SelectedAPI is
    /// created. LoadedAPI is set after CAN_Interface, so it changes only once construction
    /// succeeds.
    /// </summary>
    public void CANLoadAPI()
    {
      try
      {
        switch (SelectedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            CAN_Interface = new PCANBasic_Interface(this);
            LoadedAPI = VendorAPI.PEAK;
            break;
          case VendorAPI.KVASER:
            // A KVASER construction failure shows a dialog and resets SelectedAPI to NONE. A PEAK
            // failure is only logged by the outer catch and leaves SelectedAPI unchanged.
            try
            {
              CAN_Interface = new KVaser_interface(this);
              LoadedAPI = VendorAPI.KVASER;
            }
            catch(Exception e)
            {
              Console.WriteLine(e.Message);
              var f1 = new CustomMessageBox("ERROR in CAN_Manager, CANLoadAPI.", MessageBoxImage.Error)
              { Owner = Application.Current.MainWindow };
              f1.ShowDialog();
              Controller.LogError("ERROR in CAN_Manager, CANLoadAPI.\n" + e.Message);
              SelectedAPI = VendorAPI.NONE;
            }
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        Controller.LogError("ERROR in CAN_Manager.CANLoadAPI\n" + ex.Message);
      }

     
    }

    /// <summary>
    /// Returns an empty list when no API is loaded or when enumeration throws.
    /// </summary>
    public List<string> CANEnumerateInterfaces()
    {
      List<string> ListToFill = new List<string>();

      try
      {
        switch (LoadedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            ListToFill = (CAN_Interface as PCANBasic_Interface).HarwareCheck();
            break;
          case VendorAPI.KVASER:
            ListToFill = (CAN_Interface as KVaser_interface).HarwareCheck();
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        Controller.LogError("ERROR in CAN_Manager.CANEnumerateInterfaces\n" + ex.Message);
      }

      return ListToFill;
    }

    /// <summary>
    /// Unlike the other dispatchers there is no catch here, so vendor exceptions reach the caller.
    /// </summary>
    public List<string> CANEnumerateBaudRates()
    {
      List<string> baudratelist = new List<string>();

      switch (LoadedAPI)
      {
        case VendorAPI.NONE:
          break;
        case VendorAPI.PEAK:
          baudratelist = (CAN_Interface as PCANBasic_Interface).GetBaudRates();
          break;
        case VendorAPI.KVASER:
          baudratelist = (CAN_Interface as KVaser_interface).GetBaudRates();
          break;
        default:
          break;
      }

      return baudratelist;
    }

    /// <summary>
    /// Uses the selectedBaudRate field, so the caller must fill it before calling.
    /// </summary>
    public void SetBaudRate()
    {
      try
      {
        switch (LoadedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            (CAN_Interface as PCANBasic_Interface).SetBaudRate(selectedBaudRate);
            break;
          case VendorAPI.KVASER:
            (CAN_Interface as KVaser_interface).SetBaudRate(selectedBaudRate);
            break;
          default:
            break;
        }
      }
      catch (Exception e)
      {
        Controller.LogError("ERROR in CAN_Manager.SetBaudRate \n" + e.Message);
      }
    }

    /// <summary>
    /// Uses selectedHWInterface, so it must be set before calling.
    /// </summary>
    public void SetInterface()
    {
      try
      {
        switch (LoadedAPI)
        {
          case VendorAPI.NONE:
            break;
          case VendorAPI.PEAK:
            (CAN_Interface as PCANBasic_Interface).SetInterface(selectedHWInterface);
            break;
          case VendorAPI.KVASER:
            (CAN_Interface as KVaser_interface).SetInterface(selectedHWInterface);
            break;
          default:
            break;
        }
      }
      catch (Exception e)
      {
        Controller.LogError("ERROR in CAN_Manager.SetInterface\n" + e.Message);
      }
    }

    /// <summary>
    /// Static, so it works from the given layer's manager rather than this instance. A missing
    /// layer or manager produces an explanatory dialog instead of an exception.
    /// </summary>
    internal static void LogTrace(LayerInfo layerInfo)
    {
      try
      {
        if (layerInfo == null || layerInfo.CAN_Man == null)
        {
          string errorMsg = "";
          if (layerInfo == null)
            errorMsg = "Error: No Layer selected";
          else
            errorMsg = "Error: No Live Data Layer selected.";

          var f1 = new CustomMessageBox(errorMsg, MessageBoxImage.Hand)
          { Owner = Application.Current.MainWindow };
          f1.ShowDialog();
          return;
        }

        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.AddExtension = true;
        saveFileDialog.DefaultExt = ".txt";
        saveFileDialog.Filter = "txt (*.txt)|*.txt";
        if (saveFileDialog.ShowDialog(Application.Current.MainWindow) != true)
          return;

        string filename = saveFileDialog.FileName;

        // Creating the file and disposing it at once releases the handle; WriteAllLines below
        // replaces any existing content.
        if (!File.Exists(filename))
        {
          File.Create(filename).Dispose();
        }

        List<string> lines = new List<string>();

        // If the interface is neither vendor type, or is null, lines stays empty and an empty file
        // is written.
        if (layerInfo.CAN_Man.CAN_Interface is KVaser_interface)
        {
          KVaser_interface KVInterface = layerInfo.CAN_Man.CAN_Interface as KVaser_interface;
          lines = KVInterface.FormatLines();
        }
        else if (layerInfo.CAN_Man.CAN_Interface is PCANBasic_Interface)
        {
          PCANBasic_Interface PCANInterface = layerInfo.CAN_Man.CAN_Interface as PCANBasic_Interface;
          lines = PCANInterface.FormatLines();
        }

        System.IO.File.WriteAllLines(filename, lines);
      }
      catch (Exception ex)
      {
        // The error is both logged and shown to the user, because this is a user-started export.
        Controller.LogError("ERROR in CAN_Manager.LogTrace \n" + ex.Message);
        var f2 = new CustomMessageBox("ERROR in CAN_Manager.LogTrace.\n" + ex.Message, MessageBoxImage.Error)
        { Owner = Application.Current.MainWindow };
        f2.ShowDialog();
      }
    }
  }

}
