/*
 * Lets the user pick a serial port, tune the MCU and processing settings, and start, stop, record
 * and graph data from a DataInterface opened on that port. A 250 ms dispatcher tick drives
 * RegularUpdate, which on each refresh period compares the available ports with _dataInterfaces,
 * rebuilds the list box and reselects a port. Selecting a port goes through SelectionChanged to
 * ChangeSelectedInterface, which creates and disposes the one open DataInterface.
 * _guiProcessSettings and _guiMCUSettings hold the settings last applied. Each edit rebuilds
 * settings from the boxes, colours changed boxes red against that baseline, and enables Update
 * only when the result differs and validates.
 */
using CalriRa.Data;
using ValraRio.UI;
using CalriRa.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CalriRa.Timers;

namespace ValraRio {
    /// <summary>
    /// Interaction logic for SetupWindow.xaml
    /// </summary>
    public partial class SetupWindow : Window {
        /// <summary>
        /// Fires every 250 ms on the UI thread, so RegularUpdate and the error display can touch
        /// controls directly.
        /// </summary>
        private readonly DispatcherTimer _drawUpdateTimer;
        /// <summary>
        /// Port names currently known to be available; being sorted, the list box is rebuilt in
        /// port-name order.
        /// </summary>
        private readonly SortedSet<string> _dataInterfaces = new SortedSet<string>();
        /// <summary>
        /// Settings last applied or loaded, not what the boxes currently show; they are the
        /// baseline for the red "modified" colouring and are what Start passes to the interface.
        /// </summary>
        private ProcessSettings _guiProcessSettings;
        private MCUSettings _guiMCUSettings;
        /// <summary>
        /// Channel check boxes in channel order, so index i matches EnabledInputs[i] and
        /// SelectedInputs[i].
        /// </summary>
        private readonly CheckBox[] _inputEnableCheckBoxes = new CheckBox[8];
        /// <summary>
        /// The single open interface, or null when no port is selected; it is disposed whenever the
        /// selection moves away or its port disappears.
        /// </summary>
        private DataInterface _selectedInterface = null;
        private readonly List<HistoryGraph> _historyGraphs;
        /// <summary>
        /// Stays false while the constructor pushes settings into the boxes.
        /// </summary>
        private readonly bool _uiInitialized;
        /// <summary>
        /// Limits port scanning to once every 5 seconds, although the draw timer ticks every 250
        /// ms.
        /// </summary>
        private InlineTimer _refreshDevicesTimer;
        /// <summary>
        /// Set only while RegularUpdate refills the list box, so SelectionChanged ignores the
        /// selection changes caused by the refill.
        /// </summary>
        private bool _rebuildingDevicesList;

        public SetupWindow() {
            InitializeComponent();
            //setup checkbox array
            _inputEnableCheckBoxes[0] = Chan1CheckBox;
            _inputEnableCheckBoxes[1] = Chan2CheckBox;
            _inputEnableCheckBoxes[2] = Chan3CheckBox;
            _inputEnableCheckBoxes[3] = Chan4CheckBox;
            _inputEnableCheckBoxes[4] = Chan5CheckBox;
            _inputEnableCheckBoxes[5] = Chan6CheckBox;
            _inputEnableCheckBoxes[6] = Chan7CheckBox;
            _inputEnableCheckBoxes[7] = Chan8CheckBox;

            availableDevicesListBox.Items.Clear();

            _historyGraphs = new List<HistoryGraph>();

            // The boxes start from whatever SettingsFile already has loaded; no port is selected
            // yet, so PushSettingsToUI leaves Start, Stop and the settings panel disabled.
            _guiProcessSettings = SettingsFile.LoadedProcessSettings;
            _guiMCUSettings = SettingsFile.LoadedMCUSettings;

            PushSettingsToUI(_guiProcessSettings, _guiMCUSettings);

            _drawUpdateTimer = new DispatcherTimer();
            _drawUpdateTimer.Tick += _drawUpdateTimer_Tick;
            _drawUpdateTimer.Interval = TimeSpan.FromMilliseconds(250);

            _refreshDevicesTimer = new InlineTimer(CalriRa.TellaTro.Units.Time.FromSeconds(5), true);
            _refreshDevicesTimer.Start();
            
            _drawUpdateTimer.Start();

            // Set last, so the TextChanged and Checked events raised while filling the boxes above
            // do no validation or colouring.
            _uiInitialized = true;
        }

        private void availableDevicesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (_rebuildingDevicesList) {
                return;
            }
            // A cleared selection yields null here, which closes the current interface.
            string newComPort = availableDevicesListBox.SelectedItem as string;
            if (string.IsNullOrEmpty(newComPort)) {
                //unselected
                ChangeSelectedInterface(null);
            } else {
                //selected
                ChangeSelectedInterface(newComPort);
            }
        }

        /// <summary>
        /// Changes the open interface to the one for comPort, or closes it when comPort is null.
        /// Reselecting the same port returns early, so the running interface and its history are
        /// kept; RegularUpdate relies on this when it reselects the port in use.
        /// </summary>
        private void ChangeSelectedInterface(string comPort) {
            if (_selectedInterface != null) {
                if (_selectedInterface.CommPort == comPort) {
                    return; //not changed, no need to clear history and stuff
                } else {
                    _selectedInterface.Dispose();
                    _selectedInterface = null;
                }
            }

            if (comPort != null) {
                // The new interface gets the applied settings, not any unapplied edits still in
                // the boxes.
                _selectedInterface = new DataInterface(comPort, _guiProcessSettings.MaxHistory);
                _selectedInterface.UpdateSettings(_guiProcessSettings, _guiMCUSettings);
            }

            // This runs even when nothing is opened, so choosing no port disables Start, Stop and
            // the settings panel.
            UpdateStartStopButtonsEnabled();
        }

        private void _drawUpdateTimer_Tick(object sender, EventArgs e) {
            RegularUpdate();
            if (_selectedInterface != null) {
                //check for errors
                string errorString = _selectedInterface.GetErrorString();
                // The error text is only refreshed while an interface is open; with none, the text
                // block keeps what it last showed.
                if (string.IsNullOrEmpty(errorString)) {
                    errorTextBlock.Text = "";
                } else {
                    errorTextBlock.Text = errorString;
                }
            }
        }

        /// <summary>
        /// Called every 250 ms. When the refresh timer has elapsed it syncs the port list with the
        /// system, then it refreshes the data-rate text from the open interface.
        /// </summary>
        private void RegularUpdate() {
            //check for new and lost devices
            if (_refreshDevicesTimer.CheckAndResetToZero()) {
                bool devicesUpdated = false;
                // Example: if the known set is {COM3, COM4} and this returns {COM3, COM5}, COM5 is
                // added below, COM4 is removed after, and the list box is rebuilt.
                SortedSet<string> newPortStrings = DataInterface.GetAvailablePorts();
                //check for new and add
                foreach (string newPortString in newPortStrings) {
                    if (!_dataInterfaces.Contains(newPortString)) {
                        _dataInterfaces.Add(newPortString);
                        devicesUpdated = true;
                    }
                }
                //check for removed and remove
                List<string> removedPortStrings = null;
                // Removals are collected first and applied after this loop, because a SortedSet
                // cannot be modified while it is being enumerated.
                foreach (string dataInterface in _dataInterfaces) {
                    if (!newPortStrings.Contains(dataInterface)) {
                        if (removedPortStrings == null) {
                            //only create the list as needed, since its likely to be empty
                            removedPortStrings = new List<string>();
                        }

                        removedPortStrings.Add(dataInterface);
                    }
                }
                if (removedPortStrings != null) {
                    foreach (string removedPortString in removedPortStrings) {
                        // Losing the port in use closes its interface here. The rebuild below then
                        // falls back to the default port, if that port is present.
                        if (_selectedInterface != null && _selectedInterface.CommPort == removedPortString) {
                            //this entry was removed
                            _selectedInterface.Dispose();
                            _selectedInterface = null;
                        }
                        _dataInterfaces.Remove(removedPortString);
                        devicesUpdated = true;
                    }
                }

                //update ui
                if (devicesUpdated) {
                    // Rebuilding the list clears the current selection, and WPF reports that
                    // through SelectionChanged, which is ignored meanwhile so the interface in use
                    // is kept.
                    _rebuildingDevicesList = true;
                    availableDevicesListBox.Items.Clear();
                    foreach (string dataInterface in _dataInterfaces) {
                        availableDevicesListBox.Items.Add(dataInterface);
                    }
                    _rebuildingDevicesList = false;
                    //select the default if no selected interface
                    if (_selectedInterface == null) {
                        // Selecting through the list box raises SelectionChanged after the guard
                        // is cleared, which is what opens the interface. If the default port is
                        // empty or absent, nothing is selected and nothing opens.
                        ChangeSelectedCOMPort(_guiProcessSettings.DefaultCOMPort);
                    } else {
                        // The port in use is selected again, which keeps its interface.
                        ChangeSelectedCOMPort(_selectedInterface.CommPort);
                    }
                    // Start, Stop and the settings panel need refreshing here, since the interface
                    // may have been closed above or opened by the reselection.
                    UpdateStartStopButtonsEnabled();
                }
            }

            if (_selectedInterface == null) {
                CurrentDataRateTextBlock.Text = "";
            } else {
                // The text and colour change only when the interface reports fresh data, so
                // between samples the last reading stays on screen. The rate is shown in seconds
                // with three decimals, for example "0.500 s", and turns red when SampleRateOK is
                // false.
                if (_selectedInterface.NewLastData()) {
                    CurrentDataRateTextBlock.Text = _selectedInterface.CurrentDataRate.TotalSeconds.ToString("N3") + " s";
                    if (_selectedInterface.SampleRateOK) {
                        CurrentDataRateTextBlock.Foreground = new SolidColorBrush(Colors.Black);
                    } else {
                        CurrentDataRateTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the list entry that exactly matches comPort, which opens that interface through
        /// SelectionChanged. An empty name, or a name not in the list, leaves the selection as it
        /// is.
        /// </summary>
        private void ChangeSelectedCOMPort(string comPort) {
            if (string.IsNullOrEmpty(comPort)) {
                return;
            }
            for (int i = 0; i < availableDevicesListBox.Items.Count; i++) {
                string comPortIter = availableDevicesListBox.Items[i] as string;
                if (!string.IsNullOrEmpty(comPortIter)) {
                    if (comPortIter == comPort) {
                        availableDevicesListBox.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes both settings objects into the boxes as plain numbers; the Mark box is not
        /// touched. Each write raises TextChanged or Checked, so after construction this also
        /// re-runs SettingsUIChanged.
        /// </summary>
        private void PushSettingsToUI(ProcessSettings processSettings, MCUSettings mcuSettings) {
            MCUAverageTextBox.Text = mcuSettings.Averages.ToString();
            WindowSizeTextBox.Text = mcuSettings.WindowSize.ToString();
            LEDStartTextBox.Text = mcuSettings.LedStart.ToString();
            LEDStopTextBox.Text = mcuSettings.LedStop.ToString();

            for (int i = 0; i < _inputEnableCheckBoxes.Length; i++) {
                // EnabledInputs must have at least 8 entries, one per channel check box.
                _inputEnableCheckBoxes[i].IsChecked = processSettings.EnabledInputs[i];
            }
            ProcessAveragesTextBox.Text = processSettings.Averages.ToString();
            IntervalTextBox.Text = processSettings.SampleInterval.TotalSeconds.ToString();
            Area1StartTextBox.Text = processSettings.Area1Start.ToString();
            Area2StartTextBox.Text = processSettings.Area2Start.ToString();
            Area2StopTextBox.Text = processSettings.Area2Stop.ToString();
            FilterAmountTextBox.Text = processSettings.FilterAmount.ToString();
            autoRecordOnStartCheckBox.IsChecked = processSettings.AutoRecordOnStart;

            UpdateStartStopButtonsEnabled();
        }

        /// <summary>
        /// Red marks a box whose parsed value differs from the applied settings, black one that
        /// matches. A new brush is created on each call.
        /// </summary>
        private void UpdateUIModified(TextBox textBox, bool modified) {
            if(modified) {
                textBox.Foreground = new SolidColorBrush(Colors.Red);
            } else {
                textBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void UpdateUIModified(CheckBox checkBox, bool modified) {
            if (modified) {
                checkBox.Foreground = new SolidColorBrush(Colors.Red);
            } else {
                checkBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Builds MCU settings from the boxes and recolours each box as a side effect. A box that
        /// fails to parse leaves that field at the MCUSettings default.
        /// </summary>
        private MCUSettings MCUSettingsFromUI() {
            MCUSettings newMCUSettings = new MCUSettings();

            for (int i = 0; i < _inputEnableCheckBoxes.Length; i++) {
                // .Value assumes the channel check boxes are never indeterminate, since a null
                // IsChecked would throw here.
                newMCUSettings.SelectedInputs[i] = _inputEnableCheckBoxes[i].IsChecked.Value;
                //Note: MCU pins are written and the enabled pins are 0 (pull-up, can't be unpulled)
            }

            if (UInt16.TryParse(WindowSizeTextBox.Text, out ushort windowSize)) {
                newMCUSettings.WindowSize = windowSize;
            }
            // On a failed parse the out variable is 0, so the colour compares 0 with the applied
            // value. Text such as "x" therefore shows black when the applied window size is 0.
            UpdateUIModified(WindowSizeTextBox, windowSize != _guiMCUSettings.WindowSize);

            if (UInt16.TryParse(MCUAverageTextBox.Text, out ushort mcuAverages)) {
                newMCUSettings.Averages = mcuAverages;
            }
            UpdateUIModified(MCUAverageTextBox, mcuAverages != _guiMCUSettings.Averages);

            if(UInt16.TryParse(LEDStartTextBox.Text, out ushort ledStart)) {
                newMCUSettings.LedStart = ledStart;
            }
            UpdateUIModified(LEDStartTextBox, ledStart != _guiMCUSettings.LedStart);

            if (UInt16.TryParse(LEDStopTextBox.Text, out ushort ledStop)) {
                newMCUSettings.LedStop = ledStop;
            }
            UpdateUIModified(LEDStopTextBox, ledStop != _guiMCUSettings.LedStop);

            return newMCUSettings;
        }

        /// <summary>
        /// Builds processing settings from the boxes, with the same parse and colour rules as
        /// MCUSettingsFromUI. It is also called from UpdateStartStopButtonsEnabled, so that call
        /// recolours the boxes too.
        /// </summary>
        private ProcessSettings ProcessSettingsFromUI() {
            ProcessSettings newProcessSettings = new ProcessSettings();

            //preserve some stuff that doesn't get changed by the UI (otherwise it gets lost when saving as a file)
            newProcessSettings.DefaultCOMPort = _guiProcessSettings.DefaultCOMPort;

            for (int i = 0; i < _inputEnableCheckBoxes.Length; i++) {
                newProcessSettings.EnabledInputs[i] = _inputEnableCheckBoxes[i].IsChecked.Value;
            }

            if (UInt16.TryParse(ProcessAveragesTextBox.Text, out ushort processAverages)) {
                newProcessSettings.Averages = processAverages;
            }
            UpdateUIModified(ProcessAveragesTextBox, processAverages != _guiProcessSettings.Averages);

            // Double.TryParse uses the current culture, so the decimal separator follows the
            // system locale. The colour check below uses exact equality with the applied interval
            // in seconds.
            if (Double.TryParse(IntervalTextBox.Text, out double sampleIntervalSeconds)) {
                newProcessSettings.SampleInterval = CalriRa.TellaTro.Units.Time.FromSeconds(sampleIntervalSeconds);
            }
            UpdateUIModified(IntervalTextBox, sampleIntervalSeconds != _guiProcessSettings.SampleInterval.TotalSeconds);

            if (UInt16.TryParse(Area1StartTextBox.Text, out ushort area1Start)) {
                newProcessSettings.Area1Start = area1Start;
            }
            UpdateUIModified(Area1StartTextBox, area1Start != _guiProcessSettings.Area1Start);

            if (UInt16.TryParse(Area2StartTextBox.Text, out ushort area2Start)) {
                newProcessSettings.Area2Start = area2Start;
            }
            UpdateUIModified(Area2StartTextBox, area2Start != _guiProcessSettings.Area2Start);

            if (UInt16.TryParse(Area2StopTextBox.Text, out ushort area2Stop)) {
                newProcessSettings.Area2Stop = area2Stop;
            }
            UpdateUIModified(Area2StopTextBox, area2Stop != _guiProcessSettings.Area2Stop);

            // Whitespace-only text becomes an empty mark. Other text is kept untrimmed,
            // surrounding spaces included.
            if (!string.IsNullOrWhiteSpace(MarkTextBox.Text)) {
                newProcessSettings.Mark = MarkTextBox.Text;
            } else {
                newProcessSettings.Mark = "";
            }
            UpdateUIModified(MarkTextBox, newProcessSettings.Mark != _guiProcessSettings.Mark);

            if (UInt16.TryParse(FilterAmountTextBox.Text, out ushort filterAmount)) {
                newProcessSettings.FilterAmount = filterAmount;
            }
            // Unlike the fields above, this compares the value stored in the settings, so a failed
            // parse compares the ProcessSettings default rather than 0.
            UpdateUIModified(FilterAmountTextBox, newProcessSettings.FilterAmount != _guiProcessSettings.FilterAmount);

            if (autoRecordOnStartCheckBox.IsChecked != null) {
                newProcessSettings.AutoRecordOnStart = (bool)autoRecordOnStartCheckBox.IsChecked; //Note there are 3 states: Checked, Unchecked, Null
            }
            UpdateUIModified(autoRecordOnStartCheckBox, newProcessSettings.AutoRecordOnStart != _guiProcessSettings.AutoRecordOnStart);

            return newProcessSettings;
        }

        /// <summary>
        /// Applies pending edits when Update is enabled, which means they differ and validate, so
        /// the run starts with what the boxes show. Start needs at least one enabled input.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }
            //push settings (if neccessary and valid, as the update button is then enabled)
            if (UpdateSettingsButton.IsEnabled) {
                UpdateSettingsButton_Click(null, null);
            }
            //check we can start
            if(_guiProcessSettings.AtLeastOneInputEnabled) {
                _selectedInterface.Start(_guiProcessSettings, _guiMCUSettings);
                UpdateStartStopButtonsEnabled();
            }
            //start file recording
            if(_guiProcessSettings.AutoRecordOnStart) {
                RecordButton_Click(null, null);
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }
            _selectedInterface.Stop();
            UpdateStartStopButtonsEnabled();
        }

        /// <summary>
        /// Start is allowed only when the interface is idle and the boxes, not just the applied
        /// settings, have at least one channel on. The settings panel is locked while the interface
        /// is running.
        /// </summary>
        private void UpdateStartStopButtonsEnabled() {
            if (_selectedInterface != null) {
                ProcessSettings uiSettings = ProcessSettingsFromUI();

                StartButton.IsEnabled = !_selectedInterface.Enabled && uiSettings.AtLeastOneInputEnabled;
                StopButton.IsEnabled = _selectedInterface.Enabled;
                SettingsStackPanel.IsEnabled = !_selectedInterface.Enabled;
            } else {
                StartButton.IsEnabled = false;
                StopButton.IsEnabled = false;
                SettingsStackPanel.IsEnabled = false;
            }

        }

        /// <summary>
        /// Suggests a name built from the port and the local time, for example "Recording_COM3_"
        /// followed by the timestamp and ".csv". Recording begins only if the user confirms, in
        /// RecordFileSaveOK.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog {
                FileName = "Recording_" + _selectedInterface.CommPort + "_" + DateTimeOffset.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv",
                Filter = "CSV|*.csv",
                Title = "Comma Seperated Values (CSV)"
            };
            dialog.FileOk += RecordFileSaveOK;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Runs from the dialog's FileOk, before ShowDialog returns. The stream opened for the
        /// chosen file is handed to DataSaver.Start and is not disposed here. The record buttons
        /// swap so only Stop Record is available.
        /// </summary>
        private void RecordFileSaveOK(object sender, CancelEventArgs e) {
            _selectedInterface.DataSaver.Start(((SaveFileDialog)sender).OpenFile());
            StopRecordButton.IsEnabled = true;
            RecordButton.IsEnabled = false;
        }

        /// <summary>
        /// Stops the DataSaver of the interface open now, then swaps the record buttons back.
        /// </summary>
        private void StopRecordButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }
            _selectedInterface.DataSaver.Stop();
            RecordButton.IsEnabled = true;
            StopRecordButton.IsEnabled = false;
        }

        private void SaveRawButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog {
                FileName = "Raw_" + _selectedInterface.CommPort + "_" + DateTimeOffset.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv",
                Filter = "CSV|*.csv",
                Title = "Comma Seperated Values (CSV)"
            };
            dialog.FileOk += RawFileSaveOK;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Takes the interface's last data and writes it with SaveRaw. The stream is closed by the
        /// using block even on failure, and any exception, including one from opening the file, is
        /// shown with the file name instead of propagating.
        /// </summary>
        private void RawFileSaveOK(object sender, CancelEventArgs e) {
            LifetimeCollection data = _selectedInterface.GetLastData();
            try {
                using (Stream dataStream = ((SaveFileDialog)sender).OpenFile()) {
                    DataSaver.SaveRaw(data, false, dataStream);
                }
            } catch (Exception ex) {
                MessageBox.Show("Error saving to file: " + ((SaveFileDialog)sender).FileName + "\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Pruning closed graphs and refreshing open ones happens first, even when no port is
        /// selected.
        /// </summary>
        private void LaunchGraphButton_Click(object sender, RoutedEventArgs e) {
            UpdateHistoryGraphs();

            if (_selectedInterface == null) {
                return;
            }
            // .Value on the nullable Y-axis defaults requires both to be set in the applied
            // settings. The graph uses the applied settings, not unapplied edits in the boxes.
            HistoryGraph graph = new HistoryGraph(_guiProcessSettings, _guiProcessSettings.GraphYMinDefault.Value, _guiProcessSettings.GraphYMaxDefault.Value);
            graph.Attach(_selectedInterface);
            _historyGraphs.Add(graph);
            graph.Show();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }
            _selectedInterface.ClearHistory();
        }

        private void MCUSettingsTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            SettingsUIChanged();
        }

        private void ProcessSettingsTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            SettingsUIChanged();
        }

        private void MarkTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            SettingsUIChanged();
        }

        /// <summary>
        /// Re-evaluates pending edits: builds settings from the boxes, which also recolours them.
        /// Validate is enabled only while the edits are invalid, and Update only while they differ
        /// from the applied settings and validate. Nothing happens while no port is selected or
        /// during construction.
        /// </summary>
        private void SettingsUIChanged() {
            if (_selectedInterface == null) {
                return;
            }
            if (!_uiInitialized) {
                return;
            }

            ProcessSettings uiProcessSettings = ProcessSettingsFromUI();
            MCUSettings uiMcuSettings = MCUSettingsFromUI();
            ValidateSettingsButton.IsEnabled = !uiProcessSettings.ValidateSettings(uiMcuSettings);

            // The mark is compared separately and trimmed, so a mark-only edit still enables
            // Update, while adding or removing surrounding spaces alone does not.
            if (uiProcessSettings.IsDifferent(_guiProcessSettings) || uiMcuSettings.IsDifferent(_guiMCUSettings) || _guiProcessSettings.Mark.Trim() != MarkTextBox.Text.Trim()) {
                //enable button if something changed
                UpdateSettingsButton.IsEnabled = uiProcessSettings.ValidateSettings(uiMcuSettings);
            } else {
                UpdateSettingsButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Applies the boxes to the open interface. A full settings change is sent when either
        /// object differs; otherwise only the mark is sent.
        /// </summary>
        private void UpdateSettingsButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedInterface == null) {
                return;
            }

            // Disabled first; SettingsUIChanged at the end of each branch re-enables it only if
            // the boxes still differ from what was just applied.
            UpdateSettingsButton.IsEnabled = false;

            if (_uiInitialized) {
                ProcessSettings uiProcessSettings = ProcessSettingsFromUI();
                MCUSettings uiMcuSettings = MCUSettingsFromUI();
                if (uiProcessSettings.IsDifferent(_guiProcessSettings) || uiMcuSettings.IsDifferent(_guiMCUSettings)) {
                    _selectedInterface.UpdateSettings(uiProcessSettings, uiMcuSettings);
                    _guiProcessSettings = uiProcessSettings;
                    _guiMCUSettings = uiMcuSettings;
                    // Writing the parsed values back normalises the text, for example "007" in a
                    // box becomes "7", and clears the red colouring now that the baseline matches.
                    PushSettingsToUI(uiProcessSettings, uiMcuSettings);
                    SettingsUIChanged();
                } else {
                    //only process settings changed for the mark, just request it
                    _selectedInterface.UpdateMark(MarkTextBox.Text);
                    _guiProcessSettings.Mark = uiProcessSettings.Mark;
                    SettingsUIChanged();
                }
            }
        }

        /// <summary>
        /// Checks the boxes with the extra true argument. On success the validated objects are
        /// written back into the boxes, so whatever state validation left them in is shown; they
        /// reach the interface only through Update.
        /// </summary>
        private void ValidateSettingsButton_Click(object sender, RoutedEventArgs e) {
            ProcessSettings uiProcessSettings = ProcessSettingsFromUI();
            MCUSettings uiMcuSettings = MCUSettingsFromUI();
            if(uiProcessSettings.ValidateSettings(uiMcuSettings, true)) {
                PushSettingsToUI(uiProcessSettings, uiMcuSettings);
                SettingsUIChanged();
            }
        }

        /// <summary>
        /// Closed graphs are collected first and removed after the loop, so the list is never
        /// changed while it is being indexed. Open graphs get UpdateGUI. Only the graph launch and
        /// loading a settings file call this.
        /// </summary>
        private void UpdateHistoryGraphs() {
            List<HistoryGraph> closedGraphs = new List<HistoryGraph>();
            for (int i = 0; i < _historyGraphs.Count; i++) {
                if (_historyGraphs[i].IsClosed) {
                    closedGraphs.Add(_historyGraphs[i]);
                } else {
                    _historyGraphs[i].UpdateGUI();
                }
            }
            for (int i = 0; i < closedGraphs.Count; i++) {
                _historyGraphs.Remove(closedGraphs[i]);
            }
        }

        /// <summary>
        /// The open interface is disposed before the process exits. Environment.Exit(0) ends the
        /// whole application, including any graph windows still open.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            if (_selectedInterface != null) {
                _selectedInterface.Dispose();
            }
            base.OnClosed(e);
            Environment.Exit(0);
        }

        private void ChanxCheckBox_CheckedChanged(object sender, RoutedEventArgs e) {
            SettingsUIChanged();
        }

        private void OpenSettingsButton_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog() {
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "Configuration (*.conf) | *.conf"
            };
            if (dialog.ShowDialog() == true) {
                string filePath = dialog.FileName;
                OpenSettingsFromFile(filePath);
            }
        }

        /// <summary>
        /// Loads the file into SettingsFile and adopts its settings as the applied baseline, then
        /// refreshes the boxes. A selected interface receives the new settings at once.
        /// </summary>
        private void OpenSettingsFromFile(string filePath) {
            SettingsFile.LoadCfgFile(filePath);
            _guiProcessSettings = SettingsFile.LoadedProcessSettings;
            _guiMCUSettings = SettingsFile.LoadedMCUSettings;

            PushSettingsToUI(_guiProcessSettings, _guiMCUSettings);

            //tell device
            if (_selectedInterface != null) {
                _selectedInterface.UpdateSettings(_guiProcessSettings, _guiMCUSettings);
            }

            UpdateHistoryGraphs();
        }

        private void SaveSettingsButton_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog dialog = new SaveFileDialog() {
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "Configuration (*.conf) | *.conf"
            };
            if (dialog.ShowDialog() == true) {
                string filePath = dialog.FileName;
                SaveSettingsToFile(filePath);
            }
        }

        /// <summary>
        /// Stores the port in use as DefaultCOMPort in the applied settings before saving, so a
        /// later load with that port present selects it automatically. ProcessSettingsFromUI
        /// carries DefaultCOMPort forward so it survives Update. Save errors are shown in a message
        /// box.
        /// </summary>
        private void SaveSettingsToFile(string filePath) {
            try {
                //save the last com port used
                if(_selectedInterface != null) {
                    _guiProcessSettings.DefaultCOMPort = _selectedInterface.CommPort;
                }

                SettingsFile.SaveCfg(_guiProcessSettings, _guiMCUSettings, filePath);
            } catch (Exception ex) {
                MessageBox.Show("Error saving to file: " + filePath + "\r\n\r\n" + ex.Message);
            }
        }

        private void autoRecordOnStartCheckBox_Checked(object sender, RoutedEventArgs e) {
            SettingsUIChanged();
        }
    }
}
