/*
 * Holds the editor state for one controller preset and turns it into Intel HEX records and back,
 * using an XML configuration document kept in the application properties. The constructor reads
 * that document once and builds several things from it: controller names, mode lists for each
 * controller and each slot, ten empty mode rows per slot, and a record list made of one segment
 * record, size/16 sixteen-byte data records and an end-of-file record. UpdateNormeviaInfo must run
 * for a controller before the mode-list methods, because they index controllerCompatibleModes by
 * the controller name it stores. Save packs the selections into data records 1 to 5 and writes the
 * controller's firmware lines followed by those records. Load reads such records back into the
 * list and refills the bound properties. Apart from the constructor, the public methods catch
 * exceptions in their main body and show the message in a box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows;
using System.Reflection;

namespace CydeRix
{
    /// <summary>
    /// A bindable model. Each settable property stores its value and raises PropertyChanged with
    /// its own name on every assignment, even when the value is unchanged. Bound controls therefore
    /// refresh whenever Load or UpdateNormeviaInfo reassigns a property.
    /// </summary>
    class NormeviaSettings : INotifyPropertyChanged
    {
        #region Data Members

        /// <summary>
        /// Configuration document taken from the application properties in the constructor. Every
        /// lookup in the class is an XPath query against it, and nothing here modifies it.
        /// </summary>
        private XmlDocument aXML;

        /// <summary>
        /// Controller passed to the last UpdateNormeviaInfo call. SetCompatibleModeNames,
        /// SynchronizeTargetModesCollection and Save use it as the key into
        /// controllerCompatibleModes or to find the device node. New Mode rows get null instead of
        /// a compatible list while it is empty.
        /// </summary>
        private string _controllerName = "";
        
        /// <summary>
        /// Preset length in bytes. Divided by 16, it gives the number of sixteen-byte data records
        /// between the segment record and the end-of-file record.
        /// </summary>
        private int _presetSize;
        /// <summary>
        /// Extended-address segment of the preset. It is written as four hex digits in the type 04
        /// record, and IsHEXFileValid compares it with the segment found in a loaded file.
        /// </summary>
        private int _presetSegment;


        #endregion

        #region INotifyPropertyChanged Impelementation Details

        /// <summary>
        /// Raised by every property setter below with the property's name as a string, so a renamed
        /// property must also have its string updated.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first. A handler removed on another thread between the
        /// null check and the call then cannot cause a NullReferenceException.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Controllers Implementation Details

        /// <summary>
        /// Names of devices that carry a name attribute, in document order. Exposed read-only so
        /// bindings keep the same collection instance.
        /// </summary>
        private ObservableCollection<String> _controllerNames;

        public Dictionary<int, List<String>> slotAvailableModes = new Dictionary<int, List<string>>();
        /// <summary>
        /// For each device name, the names of the global modes that its modes/mode ids resolve to.
        /// Filled in the constructor and read, never changed, by the mode-list methods.
        /// </summary>
        public Dictionary<String, List<String>> controllerCompatibleModes = new Dictionary<string, List<string>>();

        /// <summary>
        /// Getter only. Callers change the contents, not the instance.
        /// </summary>
        public ObservableCollection<String> controllerNames
        {
            get
            {
                return _controllerNames;
            }
        }

        private string _selectedControllerName;

        /// <summary>
        /// Load sets this from the preset's hardware byte. The setter only stores and notifies; it
        /// does not call UpdateNormeviaInfo, so _controllerName keeps its old value until that is
        /// called.
        /// </summary>
        public String selectedControllerName
        {
            get
            {
                return _selectedControllerName;
            }

            set
            {
                _selectedControllerName = value;
                OnPropertyChanged("selectedControllerName");
            }
        }
        #endregion

        #region Button Shortcuts Implementation Details

        /// <summary>
        /// Display names of the shortcuts the current controller supports. Cleared and refilled by
        /// UpdateNormeviaInfo.
        /// </summary>
        private ObservableCollection<String> _buttonShortcuts;

        public ObservableCollection<String> buttonShortcuts
        {
            get
            {
                return _buttonShortcuts;
            }
        }

        private String _selectedToggleSlot1;

        /// <summary>
        /// Shortcut name picked as the slot 1 toggle. Save looks the name up under /root/shortcuts
        /// to get its code byte, and Load sets the name back from that byte.
        /// </summary>
        public String selectedToggleSlot1
        {
            get
            {
                return _selectedToggleSlot1;
            }

            set
            {
                _selectedToggleSlot1 = value;
                OnPropertyChanged("selectedToggleSlot1");
            }
        }

        private String _selectedChangeModeSlot1;

        /// <summary>
        /// Shortcut name picked as the slot 1 change key. It is stored and restored the same way as
        /// the toggle.
        /// </summary>
        public String selectedChangeModeSlot1
        {
            get
            {
                return _selectedChangeModeSlot1;
            }

            set
            {
                _selectedChangeModeSlot1 = value;
                OnPropertyChanged("selectedChangeModeSlot1");
            }
        }

        private String _selectedToggleSlot2;

        /// <summary>
        /// Slot 2 toggle shortcut. Save writes it, and Load reads it, only when chained mode is
        /// off.
        /// </summary>
        public String selectedToggleSlot2
        {
            get
            {
                return _selectedToggleSlot2;
            }

            set
            {
                _selectedToggleSlot2 = value;
                OnPropertyChanged("selectedToggleSlot2");
            }
        }

        private String _selectedChangeModeSlot2;

        /// <summary>
        /// Slot 2 change shortcut. Like the slot 2 toggle, it is skipped by Save and Load in
        /// chained mode.
        /// </summary>
        public String selectedChangeModeSlot2
        {
            get
            {
                return _selectedChangeModeSlot2;
            }

            set
            {
                _selectedChangeModeSlot2 = value;
                OnPropertyChanged("selectedChangeModeSlot2");
            }
        }

        private bool _isComboToggleSlot2Enabled;

        /// <summary>
        /// Load clears this when the chained flag byte is 1 and sets it otherwise. The
        /// mode-sequencing methods also read it as the unchained switch. When it is true, a row may
        /// offer the other slot's mode at the same position, and both collections are
        /// resynchronised after inserts and removals. When it is false, the chained branches run.
        /// </summary>
        public bool isComboToggleSlot2Enabled
        {
            get
            {
                return _isComboToggleSlot2Enabled;
            }

            set
            {
                _isComboToggleSlot2Enabled = value;
                OnPropertyChanged("isComboToggleSlot2Enabled");
            }
        }

        private bool _isComboChangeSlot2Enabled;

        /// <summary>
        /// Set together with the toggle flag in the constructor and in Load. No method in this
        /// class reads it.
        /// </summary>
        public bool isComboChangeSlot2Enabled
        {
            get
            {
                return _isComboChangeSlot2Enabled;
            }

            set
            {
                _isComboChangeSlot2Enabled = value;
                OnPropertyChanged("isComboChangeSlot2Enabled");
            }
        }

        #endregion

        #region Extra Settings Implementation details

        private bool _isCheckChainedModeSet;

        /// <summary>
        /// Saved as byte 01 or 00. When set, Save does not write slot 2's change and toggle
        /// shortcuts, and Load does not read them.
        /// </summary>
        public bool isCheckChainedModeSet
        {
            get
            {
                return _isCheckChainedModeSet;
            }

            set
            {
                _isCheckChainedModeSet = value;
                OnPropertyChanged("isCheckChainedModeSet");
            }
        }

        private bool _isInvertLEDIndicatorsSet;

        /// <summary>
        /// Saved as byte 01 or 00. When Load finds byte 1 it swaps the two guide button images.
        /// </summary>
        public bool isInvertLEDIndicatorsSet
        {
            get
            {
                return _isInvertLEDIndicatorsSet;
            }

            set
            {
                _isInvertLEDIndicatorsSet = value;
                OnPropertyChanged("isInvertLEDIndicatorsSet");
            }
        }

        private string _guideButtonImageSlot1;

        /// <summary>
        /// Pack URI of the guide button image for slot 1: the left image by default, the right
        /// image when LED indicators are inverted.
        /// </summary>
        public string guideButtonImageSlot1
        {
            get
            {
                return _guideButtonImageSlot1;
            }

            set
            {
                _guideButtonImageSlot1 = value;
                OnPropertyChanged("guideButtonImageSlot1");
            }
        }

        private string _guideButtonImageSlot2;

        /// <summary>
        /// Pack URI for slot 2, always the opposite of slot 1's image.
        /// </summary>
        public string guideButtonImageSlot2
        {
            get
            {
                return _guideButtonImageSlot2;
            }

            set
            {
                _guideButtonImageSlot2 = value;
                OnPropertyChanged("guideButtonImageSlot2");
            }
        }

        #endregion

        #region Modes Sequencing Implementation Details

        /// <summary>
        /// Ten rows are built in the constructor. Insert and remove keep that count by pairing each
        /// insertion with the removal of the last row, and each removal with an appended row. Row i
        /// is stored at the preset's mode i+1 offsets.
        /// </summary>
        private ObservableCollection<Mode> _modesSlot1Collection;

        public ObservableCollection<Mode> modesSlot1Collection
        {
            get
            {
                return _modesSlot1Collection;
            }
        }

        /// <summary>
        /// Slot 2 rows. They follow the same rules as slot 1 and are stored in records 3 and 5.
        /// </summary>
        private ObservableCollection<Mode> _modesSlot2Collection;

        public ObservableCollection<Mode> modesSlot2Collection
        {
            get
            {
                return _modesSlot2Collection;
            }
        }
        
        #endregion

        #region IHexRecords Implementation Details

        /// <summary>
        /// Index 0 is the type 04 segment record, indices 1 to size/16 are the sixteen-byte data
        /// records, and the last entry is the type 01 end-of-file record. Save and Load touch only
        /// data records 1 to 5: settings, slot 1 modes, slot 2 modes, slot 1 values and slot 2
        /// values. The preset size must therefore be at least 80.
        /// </summary>
        public List<IHexRecord> iHexRecordList = new List<IHexRecord>();

        #endregion

        #region Public Application Logic

        public NormeviaSettings()
        {
            // Requires an XmlDocument stored under "aXML" before construction. If the entry is
            // missing or of another type, the cast yields null and the next line throws
            // NullReferenceException, which nothing here catches.
            aXML = Application.Current.Properties["aXML"] as XmlDocument;
            XmlNode root = aXML.DocumentElement;

            /* Get Controller Names and Compatible Modes With Current Controller */

            _controllerNames = new ObservableCollection<string>();
            controllerCompatibleModes = new Dictionary<string, List<string>>();

            XmlNodeList devicesList = root.SelectNodes("/root/devices/device");

            // Devices are visited in document order, which becomes the order of controllerNames.
            foreach (XmlNode deviceNode in devicesList)
            {
                // Devices without a name are skipped. Two devices with the same name make
                // Dictionary.Add throw ArgumentException, which aborts construction.
                if (deviceNode.Attributes["name"] != null)
                {
                    string controllerName = deviceNode.Attributes["name"].Value;
                    _controllerNames.Add(controllerName);
                    controllerCompatibleModes.Add(controllerName, new List<string>());

                    XmlNodeList modesList = deviceNode.SelectNodes("modes/mode");

                    foreach (XmlNode node in modesList)
                    {
                        if (node.Attributes["id"] != null)
                        {
                            string modeId = node.Attributes["id"].Value;
                            // Each mode id listed under the device is resolved against the global
                            // /root/modes list. An id with no matching mode, or a mode without a
                            // name, is dropped silently.
                            XmlNode modeNode = root.SelectSingleNode("/root/modes/mode[@id=" + Utilities.GetXpathString(modeId) + "]");

                            if (modeNode != null && modeNode.Attributes["name"] != null)
                            {
                                controllerCompatibleModes[controllerName].Add(modeNode.Attributes["name"].Value);
                            }
                        }
                    }

                }
            }

            /* Set Guide Button Direction */
            guideButtonImageSlot1 = "pack://application:,,,/Resources/xbox360_left_guide_button_small.png";
            // Left image for slot 1 and right image for slot 2, the same as Load's non-inverted
            // branch.
            guideButtonImageSlot2 = "pack://application:,,,/Resources/xbox360_right_guide_button_small.png";

            /* Get Buttons As Shortcuts */

            _buttonShortcuts = new ObservableCollection<string>();

            // The slot 2 shortcut combos start enabled, which matches an unchained preset.
            isComboToggleSlot2Enabled = true;
            isComboChangeSlot2Enabled = true;
            // Keys 1 and 2 are created here, before any lookup, so later indexing by slot 1 or 2
            // finds a list.
            slotAvailableModes[1] = new List<string>();
            slotAvailableModes[2] = new List<string>();

            // Reuses devicesList to hold the global mode nodes.
            devicesList = root.SelectNodes ("/root/modes/mode");

            foreach (XmlNode modeNode in devicesList)
            {
                // Unnamed modes are ignored, as are modes without a slots node or its values
                // attribute.
                if (modeNode.Attributes["name"] != null)
                {
                    XmlNode slotsChildNode = modeNode.SelectSingleNode("slots");

                    if (slotsChildNode != null && slotsChildNode.Attributes["values"] != null)
                    {
                        string slotNumbersValue = slotsChildNode.Attributes["values"].Value;
                        string modeName = modeNode.Attributes["name"].Value;

                        // This is a substring test: "1,2" puts the mode in both lists, and "2"
                        // puts it only in slot 2.
                        if (slotNumbersValue.Contains("1"))
                        {
                            slotAvailableModes[1].Add(modeName);
                        }

                        if (slotNumbersValue.Contains("2"))
                        {
                            slotAvailableModes[2].Add(modeName);
                        }
                    }
                }
            }

            // Ten rows per slot, with an index, an empty name, no parent collection and the slot's
            // allowed modes. _controllerName is still empty at this point, so each row here
            // receives null as its compatible-mode list.
            _modesSlot1Collection = new ObservableCollection<Mode>();

            for (int i = 0; i < 10; i++)
            {
                _modesSlot1Collection.Add(new Mode(i, "", null, 1, slotAvailableModes[1], (_controllerName != "") ? controllerCompatibleModes[_controllerName] : null, true));
            }

            _modesSlot2Collection = new ObservableCollection<Mode>();

            for (int i = 0; i < 10; i++)
            {
                _modesSlot2Collection.Add(new Mode(i, "", null, 2, slotAvailableModes[2], (_controllerName != "") ? controllerCompatibleModes[_controllerName] : null, true));
            }


            /* Initialize IHxex Part */

            XmlNode presetNode = root.SelectSingleNode("/root/preset");

            // Without a preset node the size defaults to 256 and the segment is not assigned. With
            // a preset node, missing attributes give 256 for the size and 240 for the segment.
            if (presetNode == null)
            {
                _presetSize = 256;
            }
            else
            {
                if (presetNode.Attributes["size"] == null)
                {
                    _presetSize = 256;
                }
                else
                {
                    // The size is read as decimal, and int.Parse throws FormatException for other
                    // text, uncaught in the constructor.
                    _presetSize = int.Parse(presetNode.Attributes["size"].Value);
                }

                if (presetNode.Attributes["segment"] == null)
                {
                    _presetSegment = 240;
                }
                else
                {
                    // The segment is read as hexadecimal, so "F0" parses to 240, the same as the
                    // default.
                    _presetSegment = int.Parse(presetNode.Attributes["segment"].Value, System.Globalization.NumberStyles.HexNumber);
                }
            }

            // Segment record: address 0, type 04, and the segment as four hex digits as data, so
            // 240 becomes "00F0".
            iHexRecordList.Add(IHEXParser.Create_IHexRecord(0, 04, String.Format("{0:X4}", _presetSegment)));

            // Integer division: 256 gives 16 records at addresses 0x00, 0x10 … 0xF0. A size that
            // is not a multiple of 16 loses its remainder.
            for (int i = 0; i < _presetSize / 16; i++)
            {
                // Each data record gets its load address i*16 and a length of 16, so list index n
                // covers preset bytes (n−1)*16 to (n−1)*16+15.
                IHexRecord record = new IHexRecord((UInt16)(i*16), 0, 16);
                iHexRecordList.Add(record);
            }

            // The end-of-file record, type 01, has no data and is kept last so Save can write it
            // after everything else.
            iHexRecordList.Add(IHEXParser.Create_IHexRecord(0, 01, ""));
        }

        /*
        ** Updates and synchronizes GUI with data
        */
        public void UpdateNormeviaInfo(String controllerName)
        {
            try
            {
                // Stored first, so later lookups use the new controller even if an exception below
                // stops the update part-way.
                _controllerName = controllerName;

                /* Update Shortcuts Collection */

                XmlNode currentDeviceNode = aXML.SelectSingleNode("/root/devices/device[@name=" + Utilities.GetXpathString(controllerName) + "]");

                if (currentDeviceNode == null)
                {
                    // An unknown controller aborts the update before buttonShortcuts is touched.
                    throw (new ApplicationException(String.Format("Xml node \"/root/devices/device\" with name \"{0}\" is absent.",controllerName)));
                }

                XmlNode shortcutNode = currentDeviceNode.SelectSingleNode ("shortcut");

                if (shortcutNode == null)
                {
                    throw (new ApplicationException(String.Format("Xml node \"shortcut\" is absent in current node.\nCurrent node:\n{0}", currentDeviceNode.OuterXml)));
                }

                // The device's shortcut/@values string lists the codes it supports. A missing
                // values attribute throws NullReferenceException, which the catch reports.
                string  shortcutNodes =  shortcutNode.Attributes["values"].Value;
                // The four current picks are copied before the list is cleared, because clearing
                // the collection a combo box is bound to can reset its bound selection. They are
                // written back after the list is rebuilt.
                string toggle1 = "", changeMode1 = "", toggle2 = "", changeMode2 = "";

                if (selectedToggleSlot1 != null && selectedToggleSlot1 != "")
                {
                    toggle1 = selectedToggleSlot1;
                }

                if (selectedChangeModeSlot1 != null && selectedChangeModeSlot1 != "")
                {
                    changeMode1 = selectedChangeModeSlot1;
                }

                if (selectedToggleSlot2 != null && selectedToggleSlot2 != "")
                {
                    toggle2 = selectedToggleSlot2;
                }

                if (selectedChangeModeSlot2 != null && selectedChangeModeSlot2 != "")
                {
                    changeMode2 = selectedChangeModeSlot2;
                }

                if (buttonShortcuts.Count > 0)
                {
                    buttonShortcuts.Clear();
                }

                XmlNodeList shortcutsList = aXML.SelectNodes("/root/shortcuts/shortcut");

                foreach (XmlNode shortcutAvailableNode in shortcutsList)
                {
                    // Every global shortcut needs both value and name. One incomplete entry aborts
                    // the rebuild and leaves buttonShortcuts partly filled.
                    if (shortcutAvailableNode.Attributes["value"] == null || shortcutAvailableNode.Attributes["name"] == null)
                    {
                        throw (new ApplicationException(String.Format("Xml attribute \"value\" or \"name\" is absent in current node.\nCurrent node:\n{0}", shortcutAvailableNode.OuterXml)));
                    }

                    // Substring test on the device's values string: a shortcut is offered when its
                    // value text appears anywhere in that string.
                    if (shortcutNodes.Contains(shortcutAvailableNode.Attributes["value"].Value))
                    {
                        buttonShortcuts.Add(shortcutAvailableNode.Attributes["name"].Value);
                    }
                }

                // The picks are restored even when a name is no longer in the rebuilt list.
                selectedToggleSlot1 = toggle1;
                selectedChangeModeSlot1 = changeMode1;
                selectedToggleSlot2 = toggle2;
                selectedChangeModeSlot2 = changeMode2;


                /* Update Modes Sequence And Syncronize Sequence's Combo Boxes */

                List<String> firstSlotModes = new List<string>();
                List<String> secondSlotModes = new List<string>();

                XmlNode root = aXML.DocumentElement;
                // The candidates are collected in /root/modes document order, so the combo lists
                // follow the XML order.
                XmlNodeList modesList = root.SelectNodes("/root/modes/mode");

                foreach (XmlNode modeNode in modesList)
                {
                    if (modeNode.Attributes["name"] != null)
                    {
                        // A mode is kept when the controller supports it and the slot allows it.
                        // The indexer throws KeyNotFoundException for a controller missing from
                        // the dictionary.
                        if (controllerCompatibleModes[controllerName].Contains(modeNode.Attributes["name"].Value))
                        {
                            if (slotAvailableModes[1].Contains(modeNode.Attributes["name"].Value))
                            {
                                firstSlotModes.Add(modeNode.Attributes["name"].Value);
                            }

                            if (slotAvailableModes[2].Contains(modeNode.Attributes["name"].Value))
                            {
                                secondSlotModes.Add(modeNode.Attributes["name"].Value);
                            }
                        }
                    }
                }

                // For each row: remember the selection, empty both lists, offer each slot 1
                // candidate except the one picked in slot 2 at the same row, then keep the old
                // pick only if it is still offered. Slot 1 is refreshed first, so it is filtered
                // against slot 2's previous picks, while slot 2 below is filtered against slot 1's
                // refreshed ones.
                for (int i = 0; i < modesSlot1Collection.Count; i++)
				{
                    string oldSelectedFirstSlotName = "";
                    string oldSelectedFirstSlotValueName = "";

                    if (modesSlot1Collection[i].selectedName != null && modesSlot1Collection[i].selectedName != "")
                    {
                        oldSelectedFirstSlotName = modesSlot1Collection[i].selectedName;
                        // The selected value is remembered only together with a non-empty name.
                        oldSelectedFirstSlotValueName = modesSlot1Collection[i].selectedValue;
                    }

                    if (modesSlot1Collection[i].modeNamesCollection.Count > 0)
                    {
                        modesSlot1Collection[i].modeNamesCollection.Clear();
                    }

                    if (modesSlot1Collection[i].modeValuesCollection.Count > 0)
                    {
                        modesSlot1Collection[i].modeValuesCollection.Clear();
                    }

                    // Example: slot 1 candidates A, B and C with slot 2 row 3 set to B give row 3
                    // the list A, C.
                    foreach (String modeName in firstSlotModes)
                    {
                        if (modesSlot2Collection[i].selectedName != modeName)
                        {
                            modesSlot1Collection[i].modeNamesCollection.Add(modeName);
                        }
                    }

                    // The value list was cleared above and is not refilled here, yet the old value
                    // is written back along with the name.
                    if (modesSlot1Collection[i].modeNamesCollection.Contains (oldSelectedFirstSlotName))
                    {
                        modesSlot1Collection[i].selectedName = oldSelectedFirstSlotName;
                        modesSlot1Collection[i].selectedValue = oldSelectedFirstSlotValueName;
                    }
                    else
                    {
                        // A pick that is no longer offered is cleared, and the row's value combo
                        // is disabled.
                        modesSlot1Collection[i].selectedName = "";
                        modesSlot1Collection[i].selectedValue = "";
                        modesSlot1Collection[i].isValueEnabled = false;
                    }
				}

                // Mirror of the slot 1 pass, excluding in each row the mode slot 1 now has at that
                // row.
                for (int i = 0; i < modesSlot2Collection.Count; i++)
				{
                    string oldSelectedSecondSlotName = "";
                    string oldSelectedSecondSlotValueName = "";

                    if (modesSlot2Collection[i].selectedName != null && modesSlot2Collection[i].selectedName != "")
                    {
                        oldSelectedSecondSlotName = modesSlot2Collection[i].selectedName;
                        oldSelectedSecondSlotValueName = modesSlot2Collection[i].selectedValue;
                    }

                    if (modesSlot2Collection[i].modeNamesCollection.Count > 0)
                    {
                        modesSlot2Collection[i].modeNamesCollection.Clear();
                    }

                    if (modesSlot2Collection[i].modeValuesCollection.Count > 0)
                    {
                        modesSlot2Collection[i].modeValuesCollection.Clear();
                    }

                    foreach (String modeName in secondSlotModes)
                    {
                        if (modesSlot1Collection[i].selectedName != modeName)
                        {
                            modesSlot2Collection[i].modeNamesCollection.Add(modeName);
                        }
                    }

                    if (modesSlot2Collection[i].modeNamesCollection.Contains (oldSelectedSecondSlotName))
                    {
                        modesSlot2Collection[i].selectedName = oldSelectedSecondSlotName;
                        modesSlot2Collection[i].selectedValue = oldSelectedSecondSlotValueName;
                    }
                    else
                    {
                        modesSlot2Collection[i].selectedName = "";
                        modesSlot2Collection[i].selectedValue = "";
                        modesSlot2Collection[i].isValueEnabled = false;
                    }
				}
            }
            catch (Exception e)
            {
                // Errors are shown in a message box titled with the assembly's CodeBase. The
                // collections may be left partly rebuilt.
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills the candidate list at index in the other slot's collection after sourceModeName
        /// was picked. It needs UpdateNormeviaInfo to have set the controller name; otherwise the
        /// dictionary lookup throws and the catch reports it.
        /// </summary>
        public void SetCompatibleModeNames (int index, string sourceModeName, ObservableCollection<Mode> targetModesCollection, int slot)
        {
            try
            {
                // Only an empty target row has its list rebuilt. A row that already has a pick is
                // left as it is, except in the chained case below.
                if (targetModesCollection[index].selectedName == null || targetModesCollection[index].selectedName == "")
                {
                    /* Variables */

                    XmlNode root = aXML.DocumentElement;
                    XmlNodeList modesList;
                    List<String> compatibleModesIdList;
                    XmlNode compatibleModeNode;

                    compatibleModesIdList = new List<string>();
                
                    /* Get Compatibles Modes For Selected Mode And Populate Compatible Modes Id List */
                    modesList = root.SelectNodes("/root/modes/mode[@name=" + Utilities.GetXpathString(sourceModeName) + "]/compatible/mode");
                    
                    // The compatible/mode children of the source mode supply the ids, and entries
                    // without an id are skipped. An unknown source name simply yields no ids.
                    foreach (XmlNode compatibleModeIdNode in modesList)
                    {
                        if (compatibleModeIdNode.Attributes["id"] != null)
                        {
                            compatibleModesIdList.Add(compatibleModeIdNode.Attributes["id"].Value);
                        }
                    }

                    /* Update Target Modes Colletion */
                    if (targetModesCollection[index].modeNamesCollection.Count > 0)
                    {
                        // Both lists are emptied before refilling, so the value list must be
                        // refilled elsewhere once a name is picked.
                        targetModesCollection[index].modeNamesCollection.Clear();
                    }

                    if (targetModesCollection[index].modeValuesCollection.Count > 0)
                    {
                        targetModesCollection[index].modeValuesCollection.Clear();
                    }

                    // Unchained: the source mode itself is offered first, if the target slot
                    // allows it, so both slots can run the same mode at one position.
                    if (isComboToggleSlot2Enabled)
                    {
                        if (slotAvailableModes[slot].Contains(sourceModeName))
                        {
                            targetModesCollection[index].modeNamesCollection.Add(sourceModeName);
                        }
                    }

                    // Ids are resolved in the order listed under compatible. Each must name a mode
                    // the current controller supports and the target slot allows. Example: source
                    // A lists B and C, the controller supports both, and the slot allows A and C;
                    // unchained, the list becomes A, C.
                    foreach (String compatibleModeId in compatibleModesIdList)
                    {
                        compatibleModeNode = root.SelectSingleNode("/root/modes/mode[@id=" + Utilities.GetXpathString(compatibleModeId) + "]");

                        if (compatibleModeNode != null && compatibleModeNode.Attributes["name"] != null)
                        {
                            if (controllerCompatibleModes[_controllerName].Contains(compatibleModeNode.Attributes["name"].Value) && slotAvailableModes[slot].Contains(compatibleModeNode.Attributes["name"].Value))
                            {
                                targetModesCollection[index].modeNamesCollection.Add(compatibleModeNode.Attributes["name"].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Chained: a target row that already has a pick only loses the source name
                    // from its choices.
                    if (!isComboToggleSlot2Enabled)
                    {
                        if (targetModesCollection[index].modeNamesCollection.Contains(sourceModeName))
                        {
                            targetModesCollection[index].modeNamesCollection.Remove(sourceModeName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a row at index. Each collection keeps ten rows, because the last row is removed
        /// before the new one is inserted, so the last row's selection is lost.
        /// </summary>
        public void InsertModeItem(int index, ObservableCollection<Mode> sourceModesCollection, ObservableCollection<Mode> targetModesCollection, int slot)
        {
            try
            {
                // Chained (the toggle flag is false): source also gets a new row at index, built
                // from target's current name at that index and marked for the competing slot.
                if (!isComboToggleSlot2Enabled)
                {
                    sourceModesCollection.RemoveAt(sourceModesCollection.Count - 1);
                    int competitiveSlot = GetCompetitiveSlot(slot);
                    sourceModesCollection.Insert(index, new Mode(index, targetModesCollection[index].selectedName, sourceModesCollection, competitiveSlot, slotAvailableModes[competitiveSlot], (_controllerName != "") ? controllerCompatibleModes[_controllerName] : null, false));
                }

                targetModesCollection.RemoveAt(targetModesCollection.Count - 1);
                // In the chained case, source[index] is the row just inserted, so both new rows
                // are built from the same name. Unchained, it is source's existing row at that
                // index.
                targetModesCollection.Insert(index, new Mode(index, sourceModesCollection[index].selectedName, targetModesCollection, slot, slotAvailableModes[slot], (_controllerName != "") ? controllerCompatibleModes[_controllerName] : null, false));
                
                // Unchained: target's rows from index onward have moved down by one and now face
                // different partners, so both directions are resynchronised from index to the end.
                if (isComboToggleSlot2Enabled)
                {
                    SynchronizeTargetModesCollection(index, sourceModesCollection, targetModesCollection, slot);
                    SynchronizeTargetModesCollection(index, targetModesCollection, sourceModesCollection, GetCompetitiveSlot(slot));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes the row at index in each affected collection and appends a new row at the end,
        /// so ten rows remain.
        /// </summary>
        public void RemoveModeItem(int index, ObservableCollection<Mode> sourceModesCollection, ObservableCollection<Mode> targetModesCollection, int slot)
        {
            try
            {
                if (!isComboToggleSlot2Enabled)
                {
                    // Chained: before the source row goes, its mode name is offered back to each
                    // other source row i. This happens when row i's target partner is empty, or
                    // when row i's source mode lists the name as compatible.
                    if (sourceModesCollection[index].selectedName != null && sourceModesCollection[index].selectedName != "")
                    {
                        // The fixed bound of ten matches the row count built in the constructor.
                        // GetModeIdByName throws for a name absent from the XML, which ends the
                        // method in the catch.
                        for (int i = 0; i < 10; i++)
                        {
                            if (i != index)
                            {
                                if (targetModesCollection[i].selectedName != null && targetModesCollection[i].selectedName != "")
                                {
                                    List<string> compatibleModesIdList = new List<string>();
                                    XmlNode root = aXML.DocumentElement;
                                    XmlNodeList modesList = root.SelectNodes("/root/modes/mode[@name=" + Utilities.GetXpathString(sourceModesCollection[i].selectedName) + "]/compatible/mode");

                                    foreach (XmlNode compatibleModeIdNode in modesList)
                                    {
                                        if (compatibleModeIdNode.Attributes["id"] != null)
                                        {
                                            compatibleModesIdList.Add(compatibleModeIdNode.Attributes["id"].Value);
                                        }
                                    }

                                    if (!compatibleModesIdList.Contains(GetModeIdByName (sourceModesCollection[index].selectedName)))
                                    {
                                        continue;
                                    }
                                }

                                sourceModesCollection[i].modeNamesCollection.Add(sourceModesCollection[index].selectedName);
                            }
                        }
                    }

                    int competitiveSlot = GetCompetitiveSlot(slot);
                    // The row is appended before RemoveAt, so index still points at the row being
                    // removed and the count returns to ten. The new row is built from target's
                    // last name.
                    sourceModesCollection.Add(new Mode(sourceModesCollection.Count, targetModesCollection[targetModesCollection.Count - 1].selectedName, sourceModesCollection, competitiveSlot, slotAvailableModes[competitiveSlot], (_controllerName != "") ? controllerCompatibleModes[_controllerName] : null, false));
                    sourceModesCollection.RemoveAt(index);
                }

                // The same give-back for the target row: the other target rows receive its name
                // unless their source partner has a mode that does not list it as compatible.
                if (targetModesCollection[index].selectedName != null && targetModesCollection[index].selectedName != "")
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (i != index)
                        {
                            if (sourceModesCollection[i].selectedName != null && sourceModesCollection[i].selectedName != "")
                            {
                                List<string> compatibleModesIdList = new List<string>();
                                XmlNode root = aXML.DocumentElement;
                                XmlNodeList modesList = root.SelectNodes("/root/modes/mode[@name=" + Utilities.GetXpathString(sourceModesCollection[i].selectedName) + "]/compatible/mode");

                                foreach (XmlNode compatibleModeIdNode in modesList)
                                {
                                    if (compatibleModeIdNode.Attributes["id"] != null)
                                    {
                                        compatibleModesIdList.Add(compatibleModeIdNode.Attributes["id"].Value);
                                    }
                                }

                                if (!compatibleModesIdList.Contains(GetModeIdByName(targetModesCollection[index].selectedName)))
                                {
                                    continue;
                                }
                            }

                            targetModesCollection[i].modeNamesCollection.Add(targetModesCollection[index].selectedName);
                        }
                    }
                }

                // The target row is replaced the same way, with the new last row built from
                // source's last name.
                targetModesCollection.Add(new Mode(targetModesCollection.Count, sourceModesCollection[sourceModesCollection.Count - 1].selectedName, targetModesCollection, slot, slotAvailableModes[slot], (_controllerName != "") ? controllerCompatibleModes[_controllerName] : null, false));
                targetModesCollection.RemoveAt(index);

                // Unchained: partners from index onward have shifted, so both directions are
                // rebuilt.
                if (isComboToggleSlot2Enabled)
                {
                    SynchronizeTargetModesCollection(index, sourceModesCollection, targetModesCollection, slot);
                    SynchronizeTargetModesCollection(index, targetModesCollection, sourceModesCollection, GetCompetitiveSlot(slot));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds the mode list of each target row from index to the end, using the mode picked
        /// in the source row at the same position. Rows whose source row is empty are left
        /// untouched.
        /// </summary>
        public void SynchronizeTargetModesCollection (int index, ObservableCollection<Mode> sourceModesCollection, ObservableCollection<Mode> targetModesCollection, int slot)
        {
            try
            {
                for (int i = index; i < targetModesCollection.Count; i++)
                {
                   XmlNode root = aXML.DocumentElement;

                   if (sourceModesCollection[i].selectedName != null && sourceModesCollection[i].selectedName != "")
                   {
                       List<string> compatibleModesIdList = new List<string>();
                       // The ids of modes listed as compatible with the source row's mode.
                       XmlNodeList modesList = root.SelectNodes("/root/modes/mode[@name=" + Utilities.GetXpathString(sourceModesCollection[i].selectedName) + "]/compatible/mode");

                       foreach (XmlNode compatibleModeIdNode in modesList)
                       {
                           if (compatibleModeIdNode.Attributes["id"] != null)
                           {
                               compatibleModesIdList.Add(compatibleModeIdNode.Attributes["id"].Value);
                           }
                       }

                       string oldTargetModeSelectedName = "";
                       string oldTargetModeSelectedValue = "";

                       if (targetModesCollection[i].selectedName != null && targetModesCollection[i].selectedName != "")
                       {
                           // The target's pick is kept if its mode id is compatible with the
                           // source mode, or, when unchained, if the slot allows the source mode
                           // itself. Otherwise it is cleared below. GetModeIdByName throws on an
                           // unknown name, and the catch then stops the loop.
                           if (compatibleModesIdList.Contains(GetModeIdByName(targetModesCollection[i].selectedName)) || (isComboToggleSlot2Enabled && slotAvailableModes[slot].Contains(sourceModesCollection[i].selectedName)))
                           {
                               oldTargetModeSelectedName = targetModesCollection[i].selectedName;
                               oldTargetModeSelectedValue = targetModesCollection[i].selectedValue;
                           }
                       }

                       // The value list is emptied along with the names, and only the chosen value
                       // string is carried over.
                       if (targetModesCollection[i].modeNamesCollection.Count > 0)
                       {
                           targetModesCollection[i].modeNamesCollection.Clear();
                       }

                       if (targetModesCollection[i].modeValuesCollection.Count > 0)
                       {
                           targetModesCollection[i].modeValuesCollection.Clear();
                       }

                       if (isComboToggleSlot2Enabled && slotAvailableModes[slot].Contains(sourceModesCollection[i].selectedName))
                       {
                           // Unchained: the source mode is offered first, as in
                           // SetCompatibleModeNames.
                           targetModesCollection[i].modeNamesCollection.Add(sourceModesCollection[i].selectedName);
                       }

                       foreach (String compatibleModeId in compatibleModesIdList)
                       {
                           XmlNode compatibleModeNode = root.SelectSingleNode("/root/modes/mode[@id=" + Utilities.GetXpathString(compatibleModeId) + "]");
                           if (compatibleModeNode != null && compatibleModeNode.Attributes["name"] != null)
                           {
                               // Candidates must be supported by the current controller and
                               // allowed in this slot.
                               if (controllerCompatibleModes[_controllerName].Contains(compatibleModeNode.Attributes["name"].Value) && slotAvailableModes[slot].Contains(compatibleModeNode.Attributes["name"].Value))
                               {
                                   targetModesCollection[i].modeNamesCollection.Add(compatibleModeNode.Attributes["name"].Value);
                               }
                           }
                       }

                       // Restores the kept pick, or empties the row when it was not kept. The
                       // value is restored alongside.
                       targetModesCollection[i].selectedName = oldTargetModeSelectedName;
                       targetModesCollection[i].selectedValue = oldTargetModeSelectedValue;

                       // Chained: a target may not repeat its source partner's mode, so such a
                       // pick is undone, the name is taken out of the list and the value combo is
                       // disabled.
                       if (targetModesCollection[i].selectedName != null && targetModesCollection[i].selectedName != "" && !isComboToggleSlot2Enabled && sourceModesCollection[i].selectedName == targetModesCollection[i].selectedName)
                       {
                           targetModesCollection[i].selectedValue = "";
                           targetModesCollection[i].modeValuesCollection.Clear();
                           targetModesCollection[i].selectedName = "";
                           targetModesCollection[i].modeNamesCollection.Remove(sourceModesCollection[i].selectedName);
                           targetModesCollection[i].isValueEnabled = false;
                       }

                   }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills data records 1 to 5 from the current state, recomputes their checksums, and then
        /// writes the output as the controller's firmware lines followed by these records. If a
        /// step fails before the output file is opened, the target file is left untouched.
        /// </summary>
        public void Save(String path)
        {
            string data = "";
            string value = "";
            ushort address = 0;

            StreamWriter outputFile = null;
            StreamReader staticPartOfHEXFile = null;

            try
            {
                address = 0;
                // Each GetData call leaves the byte as two hex digits in data and its offset in
                // address. Record 1 spans preset bytes 0x00 to 0x0F, so the offset is the index
                // directly. Byte.Parse accepts up to "FF"; a longer value overflows and is
                // reported.
                GetData("/root/version", "value", "/root/preset/version", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                address = 0;
                // The device's value attribute becomes the hardware byte. Load maps it back by
                // matching the byte, written in decimal, against device/@value.
                GetData("/root/devices/device[@name=" + Utilities.GetXpathString (_controllerName) + "]", "value", "/root/preset/hardware", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                // Booleans become "01" or "00". With an empty value path, GetData passes value
                // through unchanged as data.
                value = String.Format("{0:X2}", Convert.ToInt32(isCheckChainedModeSet));
                address = 0;
                GetData("", "", "/root/preset/chained", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                value = String.Format("{0:X2}", Convert.ToInt32(isInvertLEDIndicatorsSet));
                address = 0;
                GetData("", "", "/root/preset/ledselect", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                // The number of rows with a selected name, as two hex digits, so 7 rows give "07".
                value = String.Format("{0:X2}", GetSelectedModesCount(modesSlot1Collection));
                address = 0;
                GetData("", "", "/root/preset/slot[@value='1']/number", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                value = String.Format("{0:X2}", GetSelectedModesCount(modesSlot2Collection));
                address = 0;
                GetData("", "", "/root/preset/slot[@value='2']/number", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                address = 0;
                // Shortcuts are looked up by their display name to get the code byte. An unknown
                // or empty name makes GetData throw, and nothing is written.
                GetData("/root/shortcuts/shortcut[@name=" + Utilities.GetXpathString(selectedChangeModeSlot1)  + "]", "value", "/root/preset/slot[@value='1']/change", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                address = 0;
                GetData("/root/shortcuts/shortcut[@name=" + Utilities.GetXpathString(selectedToggleSlot1) + "]", "value", "/root/preset/slot[@value='1']/toggle", "offset", ref value, ref address, ref data, false);
                iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);

                address = 0;

                // In chained mode the slot 2 shortcut bytes are left as they are in record 1.
                if (!isCheckChainedModeSet)
                {
                    GetData("/root/shortcuts/shortcut[@name=" + Utilities.GetXpathString(selectedChangeModeSlot2)   + "]", "value", "/root/preset/slot[@value='2']/change", "offset", ref value, ref address, ref data, false);
                    iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);
                }

                address = 0;

                if (!isCheckChainedModeSet)
                {
                    GetData("/root/shortcuts/shortcut[@name=" + Utilities.GetXpathString(selectedToggleSlot2) + "]", "value", "/root/preset/slot[@value='2']/toggle", "offset", ref value, ref address, ref data, false);
                    iHexRecordList[1].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);
                }

                // The checksum is recomputed only after every write to record 1, so it covers the
                // final bytes.
                iHexRecordList[1].checksum = IHEXParser.Checksum_IHexRecord(iHexRecordList[1]);

                data = "";

                /* Save HEX For Slot 1 Modes Sequencing */

                for (int i = 0; i < modesSlot1Collection.Count; i++)
				{
                    if (i == 0)
                    {
                        GetAddress("/root/preset/slot[@value='1']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "offset", ref address);
                    }

                    // Rows without a name leave their byte in record 2 unchanged.
                    if (modesSlot1Collection[i].selectedName != null && modesSlot1Collection[i].selectedName != "")
                    {
                        GetData("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedName) + "]", "value", "/root/preset/slot[@value='1']/modes/mode[@value=" + Utilities.GetXpathString ((i + 1).ToString()) + "]", "offset", ref value, ref address, ref data, false);

                        // Mode offsets are absolute preset addresses. Subtracting 16 gives the
                        // index inside record 2, which starts at 0x10, so an offset of 0x13 gives
                        // byte 3.
                        address -= 16;
                        iHexRecordList[2].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);
                    }

				}

                iHexRecordList[2].checksum = IHEXParser.Checksum_IHexRecord(iHexRecordList[2]);

                data = "";

                /* Save HEX For Slot 2 Modes Sequencing */

                for (int i = 0; i < modesSlot2Collection.Count; i++)
				{
                    if (i == 0)
                    {
                        GetAddress("/root/preset/slot[@value='2']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "offset", ref address);
                    }

                    if (modesSlot2Collection[i].selectedName != null && modesSlot2Collection[i].selectedName != "")
                    {
                        GetData("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedName) + "]", "value", "/root/preset/slot[@value='2']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "offset", ref value, ref address, ref data, false);

                        // Record 3 starts at 0x20, so offset 0x25 gives byte 5.
                        address -= 32;
                        iHexRecordList[3].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);
                    }

				}

                iHexRecordList[3].checksum = IHEXParser.Checksum_IHexRecord(iHexRecordList[3]);

                data = "";

                /* Save HEX For Slot 1 Modes Sequencing Values */

                for (int i = 0; i < modesSlot1Collection.Count; i++)
				{
                    if (i == 0)
                    {
                        GetAddress("/root/preset/slot[@value='1']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "value_offset", ref address);
                    }

                    string modeValueCollectionId = "";
                    
                    // Values are written only for rows with a selected value. The mode's values
                    // node either names a shared collection or lists value nodes directly.
                    if (modesSlot1Collection[i].selectedValue != null && modesSlot1Collection[i].selectedValue != "")
                    {
                        /* We suppose that mode values node can be only "value" or "collection" node. */

                        modeValueCollectionId = GetName("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedName) + "]/values", "collection");

                        // GetName returns an empty string when the collection attribute is absent,
                        // so this branch handles values listed under the mode itself.
                        if (modeValueCollectionId == "")
                        {
                            string xpath = "/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedName) + "]/values/value[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedValue) + "]";
                            GetData(xpath, "value", "/root/preset/slot[@value='1']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "value_offset", ref value, ref address, ref data, false);
                        }
                        else
                        {
                            string xpath = "/root/value_collections/collection[@id=" + Utilities.GetXpathString(modeValueCollectionId) + "]/value[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedValue)  + "]";
                            GetData(xpath, "value", "/root/preset/slot[@value='1']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "value_offset", ref value, ref address, ref data, false);
                        }

                        // Record 4 starts at 0x30, so value_offset 0x31 gives byte 1.
                        address -= 48;
                        iHexRecordList[4].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);
                    }

				}

                iHexRecordList[4].checksum = IHEXParser.Checksum_IHexRecord(iHexRecordList[4]);

                data = "";

                /* Save HEX For Slot 2 Modes Sequencing Values */

                for (int i = 0; i < modesSlot2Collection.Count; i++)
				{
                    if (i == 0)
                    {
                        GetAddress("/root/preset/slot[@value='2']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "value_offset", ref address);
                    }
                    
                    string modeValueCollectionId = "";

                    if (modesSlot2Collection[i].selectedValue != null && modesSlot2Collection[i].selectedValue != "")
                    {
                        /* We suppose that mode values node can be only "value" or "collection" node. */

                        modeValueCollectionId = GetName("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedName) + "]/values", "collection");

                        if (modeValueCollectionId == "")
                        {
                            string xpath = "/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedName) + "]/values/value[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedValue) + "]";
                            GetData(xpath, "value", "/root/preset/slot[@value='2']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "value_offset", ref value, ref address, ref data, false);
                        }
                        else
                        {
                            string xpath = "/root/value_collections/collection[@id=" + Utilities.GetXpathString(modeValueCollectionId) + "]/value[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedValue)  + "]";
                            GetData(xpath, "value", "/root/preset/slot[@value='2']/modes/mode[@value=" + Utilities.GetXpathString((i + 1).ToString()) + "]", "value_offset", ref value, ref address, ref data, false);
                        }

                        // Record 5 starts at 0x40.
                        address -= 64;
                        iHexRecordList[5].data[address] = Byte.Parse(data, System.Globalization.NumberStyles.HexNumber);
                    }

				}

                iHexRecordList[5].checksum = IHEXParser.Checksum_IHexRecord(iHexRecordList[5]);

                /* Initialize Output File As Application Profile */

                outputFile = new StreamWriter(path, false, Encoding.ASCII);

                /* Get Firmware HEX-File For Selected Controller */

                string staticHexFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Substring(8)) + @"\" + (GetName("/root/devices/device[@name=" + Utilities.GetXpathString(_controllerName) + "]", "file_name")); /* http://msdn.microsoft.com/en-us/library/system.reflection.assembly.getexecutingassembly.aspx */
               
                /* Initialize Input File As Static Choosen Device Firmware HEX File */
                
                staticPartOfHEXFile = new StreamReader(staticHexFilePath);

                string recordData = "";

                /* Read All Records From Device HEX-File And Write them Into Output File With Checking For Needing To Skip. */

                while ((recordData = staticPartOfHEXFile.ReadLine()) != null)
                {
                    // ReadLine drops line endings. Blank lines are skipped, and so is the
                    // firmware's own end-of-file record (type 01), so that the preset records below
                    // are not written after it. Every other firmware line is copied unchanged.
                    if (recordData == "" || (recordData.Length >= 9 && recordData.Substring(7, 2) == "01"))
                    {
                        continue;
                    }

                    else
                    {
                        // Every other firmware line is copied as it was read, including its own
                        // segment records.
                        outputFile.WriteLine(recordData);
                    }
                }

                /* 1. Write All Records To The Output File Except End Of File Record. */
                foreach (var r in iHexRecordList)
                {
                    // Records are written in list order, the segment record first and then the
                    // data records. The end-of-file record is held back so it comes after all of
                    // them.
                    if (r.type != 1)
                    {
                        IHEXParser.Write_IHexRecord(r, outputFile);
                    }
                }

                /* 2. Write End Of File Record. */
                IHEXParser.Write_IHexRecord(iHexRecordList[iHexRecordList.Count - 1], outputFile);
            }
            catch (Exception e)
            {
                // Errors are shown in a message box. A failure while copying leaves a partly
                // written output file.
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Both streams are closed on every path, including after an exception.
                if (outputFile != null)
                {
                    outputFile.Close();
                }

                if (staticPartOfHEXFile != null)
                {
                    staticPartOfHEXFile.Close();
                }
            }
        }
        /// <summary>
        /// Rebuilds the record list, reads the preset records from the file into it, and then
        /// decodes records 1 to 5 into the bound properties and mode rows.
        /// </summary>
        public void Load(String path)
        {
            // Must come before IsHEXFileValid, which writes parsed records into this list by
            // index.
            InitializeIHexRecordList();

            if (!IsHEXFileValid(path))
            {
                // On an invalid file, no property or row is changed, but the list keeps any
                // records read before the failure.
                MessageBox.Show("The preset HEX-file is corrupt or has wrong format.", Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                int counter = 0;
                UInt16 address = 0;
                string xPath = "";
                string data = "";

                int slot_1_modes_length = 0;
                int slot_2_modes_length = 0;
                 
                // counter is one-based, so case 2 handles list index 1 (the settings record) and
                // cases 3 to 6 handle indices 2 to 5. The segment record and all later records
                // fall to default. Order matters: case 2 reads the slot counts, and cases 3 and 4
                // set the names that cases 5 and 6 use to find values.
                foreach (var currentIHexRecord in iHexRecordList)
	            {
                    counter++;

	                switch (counter)
	                {
	                    case 2:
                            xPath = "";
                            // With an empty value path, GetData only looks up the offset into
                            // address.
                            GetData("", "", "/root/preset/hardware", "offset", ref xPath, ref address, ref data, false);
                            // The hardware byte is formatted in decimal, so byte 3 must match a
                            // device whose value is "3". An unmatched byte gives an empty
                            // controller name.
                            selectedControllerName = GetName("/root/devices/device[@value=" + Utilities.GetXpathString(String.Format("{0}", currentIHexRecord.data[address])) + "]", "name");
                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/chained", "offset", ref xPath, ref address, ref data, false);

		                    // Byte 1 means chained: both slot 2 shortcut combos are disabled and
		                    // the unchained switch is turned off. Any other byte means unchained.
		                    if (currentIHexRecord.data[address] == 1)
		                    {
                                isCheckChainedModeSet = true;
                                isComboToggleSlot2Enabled = false;
                                isComboChangeSlot2Enabled = false;
		                    }
		                    else
		                    {
                                isCheckChainedModeSet = false;
                                isComboToggleSlot2Enabled = true;
                                isComboChangeSlot2Enabled = true;
		                    }

                            xPath = "";
                            GetData("", "", "/root/preset/ledselect", "offset", ref xPath, ref address, ref data, false);

		                    if (currentIHexRecord.data[address] == 1)
		                    {
                                isInvertLEDIndicatorsSet = true;
                                // Inverted indicators swap the images, so slot 1 shows the right
                                // button.
                                guideButtonImageSlot1 = "pack://application:,,,/Resources/xbox360_right_guide_button_small.png";
                                guideButtonImageSlot2 = "pack://application:,,,/Resources/xbox360_left_guide_button_small.png";
		                    }
		                    else
		                    {
                                isInvertLEDIndicatorsSet = false;
                                guideButtonImageSlot1 = "pack://application:,,,/Resources/xbox360_left_guide_button_small.png";
                                guideButtonImageSlot2 = "pack://application:,,,/Resources/xbox360_right_guide_button_small.png";
		                    }

                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/slot[@value='1']/number", "offset", ref xPath, ref address, ref data, false);
                            // The number of stored slot 1 modes, used by cases 3 and 5.
                            slot_1_modes_length = currentIHexRecord.data[address];

                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/slot[@value='2']/number", "offset", ref xPath, ref address, ref data, false);
                            slot_2_modes_length = currentIHexRecord.data[address];

                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/slot[@value='1']/change", "offset", ref xPath, ref address, ref data, false);
                            // Shortcut codes are matched as "0x" followed by two upper-case hex
                            // digits, so byte 10 matches value "0x0A". No match gives an empty
                            // name.
                            selectedChangeModeSlot1 = GetName("/root/shortcuts/shortcut[@value=" + Utilities.GetXpathString(String.Format("0x{0:X2}", currentIHexRecord.data[address])) + "]", "name");
                            
                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/slot[@value='1']/toggle", "offset", ref xPath, ref address, ref data, false);
                            selectedToggleSlot1 = GetName("/root/shortcuts/shortcut[@value=" + Utilities.GetXpathString(String.Format("0x{0:X2}", currentIHexRecord.data[address])) + "]", "name");

                            // continue moves on to the next record and leaves the slot 2 shortcuts
                            // as they were.
                            if (isCheckChainedModeSet)
                            {
                                continue;
                            }

                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/slot[@value='2']/change", "offset", ref xPath, ref address, ref data, false);
                            selectedChangeModeSlot2 = GetName("/root/shortcuts/shortcut[@value=" + Utilities.GetXpathString(String.Format("0x{0:X2}", currentIHexRecord.data[address])) + "]", "name");

                            xPath = "";
                            address = 0;
                            GetData("", "", "/root/preset/slot[@value='2']/toggle", "offset", ref xPath, ref address, ref data, false);
                            selectedToggleSlot2 = GetName("/root/shortcuts/shortcut[@value=" + Utilities.GetXpathString(String.Format("0x{0:X2}", currentIHexRecord.data[address])) + "]", "name");
       
                            break;
                        case 3:
                            /* Update Mode Sequencing GUI Collection */

                            foreach (Mode mode in modesSlot1Collection)
                            {
                                // Every row is cleared first, so rows past the stored count end up
                                // empty.
                                mode.selectedName = null;
                                mode.selectedValue = null;
                                mode.isValueEnabled = false;
                            }

                            // Rows 0 to count−1 are read. A count above ten throws
                            // ArgumentOutOfRangeException, which the catch reports after the
                            // earlier rows are set.
                            for (int i = 0; i < slot_1_modes_length; i++)
                            {
                                xPath = "";
                                address = 0;
                                GetData("", "", "/root/preset/slot[@value='1']/modes/mode[@value='" + (i + 1).ToString() + "']", "offset", ref xPath, ref address, ref data, false);
                                // The offset minus 16 gives the index in record 2, mirroring Save.
                                address -= 16;
                                // Mode codes are matched as "0x" plus two hex digits. An unknown
                                // code leaves the row's name empty.
                                modesSlot1Collection[i].selectedName = GetName("/root/modes/mode[@value=" + Utilities.GetXpathString(String.Format("0x{0:X2}", currentIHexRecord.data[address])) + "]", "name");
                            }
                            break;                           
			            case 4:
                            /* Update Mode Sequencing GUI Collection */
                            foreach (Mode mode in modesSlot2Collection)
                            {
                                mode.selectedName = null;
                                mode.selectedValue = null;
                                mode.isValueEnabled = false;
                            }

                            for (int i = 0; i < slot_2_modes_length; i++)
                            {
                                xPath = "";
                                address = 0;
                                GetData("", "", "/root/preset/slot[@value='2']/modes/mode[@value='" + (i + 1).ToString() + "']", "offset", ref xPath, ref address, ref data, false);
                                address -= 32;
                                // The same lookup for slot 2, with offsets reduced by 32 to index
                                // into record 3.
                                modesSlot2Collection[i].selectedName = GetName("/root/modes/mode[@value=" + Utilities.GetXpathString(String.Format("0x{0:X2}", currentIHexRecord.data[address])) + "]", "name");
                            }
                            break;                           
			            case 5:
                            {
                                for (int i = 0; i < slot_1_modes_length; i++)
                                {
                                    xPath = "";
                                    address = 0;
                                    GetData("", "", "/root/preset/slot[@value='1']/modes/mode[@value='" + (i + 1).ToString() + "']", "value_offset", ref xPath, ref address, ref data, false);
                                    address -= 48;

                                    // Uses the mode name set in case 3 to find whether the mode's
                                    // values live in a shared collection.
                                    xPath = GetName("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedName) + "]/values", "collection");
                                    string foundValue = "";

                                    if (xPath == "")
                                    {
                                        // Values are matched by the byte in decimal, so byte 5
                                        // matches value "5". No match gives an empty value.
                                        foundValue = GetName("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot1Collection[i].selectedName) + "]/values/value[@value=" + Utilities.GetXpathString(String.Format("{0}", currentIHexRecord.data[address])) + "]", "name");
                                    }
                                    else
                                    {
                                        foundValue = GetName("/root/value_collections/collection[@id=" + Utilities.GetXpathString(xPath) + "]/value[@value=" + Utilities.GetXpathString(String.Format("{0}", currentIHexRecord.data[address])) + "]", "name");
                                    }

                                    // Overwrites the row's value even when the lookup found
                                    // nothing.
                                    modesSlot1Collection[i].selectedValue = foundValue;
                                }
                            }
                            break;
			            case 6:
                            {
                                for (int i = 0; i < slot_2_modes_length; i++)
                                {
                                    xPath = "";
                                    address = 0;
                                    GetData("", "", "/root/preset/slot[@value='2']/modes/mode[@value='" + (i + 1).ToString() + "']", "value_offset", ref xPath, ref address, ref data, false);
                                    // Record 5 starts at 0x40, so value offsets are reduced by 64.
                                    address -= 64;

                                    xPath = GetName("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedName) + "]/values", "collection");
                                    string foundValue = "";

                                    if (xPath == "")
                                    {
                                        foundValue = GetName("/root/modes/mode[@name=" + Utilities.GetXpathString(modesSlot2Collection[i].selectedName) + "]/values/value[@value=" + Utilities.GetXpathString(String.Format("{0}", currentIHexRecord.data[address])) + "]", "name");
                                    }
                                    else
                                    {
                                        foundValue = GetName("/root/value_collections/collection[@id=" + Utilities.GetXpathString(xPath) + "]/value[@value=" + Utilities.GetXpathString(String.Format("{0}", currentIHexRecord.data[address])) + "]", "name");                              
                                    }

                                    modesSlot2Collection[i].selectedValue = foundValue;
                                }
                            }
                            break;
                        default:
			                break;
	                }

                }
            }
            catch (Exception e)
            {
                // Errors are shown in a message box, and the fields already set keep their new
                // values.
                MessageBox.Show(String.Format("An exception has occurred.{0}{1}", Environment.NewLine, e.Message), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Private Utility Logic

        /// <summary>
        /// Returns the id of the mode with this name. Throws ApplicationException when the mode or
        /// its id is missing, and callers leave that to their catch.
        /// </summary>
        private string GetModeIdByName (string name)
        {
            XmlNode root = aXML.DocumentElement;
            XmlNode node = root.SelectSingleNode("/root/modes/mode[@name=" + Utilities.GetXpathString(name) + "]");
            
            if (node == null)
            {
                throw (new ApplicationException ("Xml node \"mode\" with attribute \"name\" is absent in xml."));
            }

            if (node.Attributes["id"] == null)
            {
                throw (new ApplicationException(String.Format("Xml attribute \"name\" is absent in current node.\nCurrent node:\n{0}", node.OuterXml)));
            }

            return node.Attributes["id"].Value;
        }

        /// <summary>
        /// Maps 1 to 2 and every other number to 1.
        /// </summary>
        private int GetCompetitiveSlot (int slot)
        {
            if (slot == 1)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Resolves a byte and its offset. With a value path, it reads attr1 from that node and
        /// normalises it to hex digits. With an empty value path, the incoming value is kept. When
        /// add is false, it also sets address from attr2 at the offset path and copies value into
        /// data. When add is true, it appends value, or "FF" when value is empty, to data and
        /// leaves address unchanged.
        /// </summary>
        private void GetData(String valueNodePath, String attr1, String offsetNodePath, String attr2, ref String value, ref UInt16 address, ref String data, bool add)
        {
            String offsetString = "";

            XmlNode root = aXML.DocumentElement;
            XmlNode child = null;

            if (valueNodePath != "")
            {
                child = root.SelectSingleNode(valueNodePath);

                if (child == null)
                {
                    throw (new ApplicationException(String.Format("Xml node \"{0}\" is absent in xml.", valueNodePath)));
                }

                if (child.Attributes[attr1] == null)
                {
                    throw (new ApplicationException(String.Format("Xml attribute \"{0}\" is absent in current node.\nCurrent node:\n{1}", attr1, child.OuterXml)));
                }

                value = child.Attributes[attr1].Value;
                // Any x or X means the first two characters are treated as a prefix and dropped.
                // Other text must be decimal, and Convert.ToInt32 throws FormatException if it is
                // not.
                if (value.Contains('x') || value.Contains('X'))
                {
                    value = value.Substring(2);
                }
                else
                {
                    // X2 pads to at least two digits: "26" gives "1A", while 300 gives "12C",
                    // which Byte.Parse in the callers rejects.
                    value = String.Format("{0:X2}", Convert.ToInt32 (value));
                }
            }

            if (add)
            {
                if (value == "")
                {
                    data += "FF";
                }
                else
                {
                    data += value;
                }
            }
            else
            {
                // An empty offset path leaves address as it was and only copies value into data.
                if (offsetNodePath != "")
                {
                    child = root.SelectSingleNode(offsetNodePath);

                    if (child == null)
                    {
                        throw (new ApplicationException(String.Format("Xml node \"{0}\" is absent in xml.", offsetNodePath)));
                    }

                    if (child.Attributes[attr2] == null)
                    {
                        throw (new ApplicationException(String.Format("Xml attribute \"{0}\" is absent in current node.\nCurrent node:\n{1}", attr2, child.OuterXml)));
                    }

                    // The first two characters are dropped unconditionally before the hex parse,
                    // so "0x13" gives 19.
                    offsetString = child.Attributes[attr2].Value.Substring(2);
                    address = UInt16.Parse(offsetString, System.Globalization.NumberStyles.HexNumber);
                }

                data = value;
            }
        }

        /// <summary>
        /// Counts the rows whose selectedName is neither null nor empty, wherever they sit in the
        /// collection.
        /// </summary>
        private int GetSelectedModesCount (ObservableCollection<Mode> targetCollection)
        {
            int counter = 0;

            foreach (Mode mode in targetCollection)
            {
                if (mode.selectedName != null && mode.selectedName != "")
                {
                    counter++;
                }
            }

            return counter;
        }

        /// <summary>
        /// Reads attr at the given node, drops its first two characters and parses the rest as hex
        /// into address. Throws when the node or attribute is missing.
        /// </summary>
        private void GetAddress(String offsetNodePath, String attr, ref UInt16 address)
        {
            XmlNode root = aXML.DocumentElement;
            XmlNode child = root.SelectSingleNode(offsetNodePath);

            if (child == null)
            {
                throw (new ApplicationException(String.Format ("Xml node \"{0}\" is absent in xml.", offsetNodePath)));
            }

            if (child.Attributes[attr] == null)
            {
                throw (new ApplicationException(String.Format ("Xml attribute \"{0}\" is absent in current node.\nCurrent node:\n{1}", attr, child.OuterXml)));
            }

            String offsetString = child.Attributes[attr].Value.Substring(2);

            address = UInt16.Parse(offsetString, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Returns the attribute value, or an empty string when the node, the attribute or the
        /// XPath itself fails. Callers test for an empty string instead of catching.
        /// </summary>
        private String GetName (String xmlPath, String attr)
        {
            XmlNode root = null;
            XmlNode node = null;
            String name = "";

            try
            {
                root = aXML.DocumentElement;
                node = root.SelectSingleNode(xmlPath);

                if (node == null)
                {
                    throw (new ApplicationException(String.Format("Xml node \"{0}\" is absent in xml.", xmlPath)));
                }

                if (node.Attributes[attr] == null)
                {
                    throw (new ApplicationException(String.Format("Xml attribute \"{0}\" is absent in current node.\nCurrent node:\n{1}", attr, node.OuterXml)));
                }

                name = node.Attributes[attr].Value;
            }
            catch (Exception)
            {
                name = "";
            }
            
            return name;
        }

        /// <summary>
        /// Scans the file for a type 04 record whose two data bytes equal _presetSegment, then
        /// parses each type 00 record after it into iHexRecordList[1], [2] and so on. Returns false
        /// for more than sixteen such records, for a record the parser rejects, or for any
        /// exception, such as a line too short for the substrings.
        /// </summary>
        private bool IsHEXFileValid (String path)
        {
            StreamReader presetHexFile = null;
            bool result = true;

            try
            {
                int recIndex = 1;
                String recordBuff = "";

                presetHexFile = new StreamReader(path);
                recordBuff = presetHexFile.ReadLine();

                bool foundSegmentTypeRecord = false;

                while (recordBuff != null)
                {
                    // Fields by Intel HEX position: characters 1 and 2 hold the byte count, 7 and
                    // 8 the record type, and 9 to 12 the first two data bytes. A segment line for
                    // 240 reads ":02000004", then "00F0", then its checksum.
                    if (Int32.Parse(recordBuff.Substring(1, 2), System.Globalization.NumberStyles.HexNumber) == 02 &&
                        Int32.Parse(recordBuff.Substring(7, 2), System.Globalization.NumberStyles.HexNumber) == 04 && 
                        Int32.Parse (recordBuff.Substring(9, 4), System.Globalization.NumberStyles.HexNumber) == _presetSegment)
                    {
                        // Once found, the flag stays set, so each later data record in the file is
                        // taken as part of the preset.
                        foundSegmentTypeRecord = true;

                        recordBuff = presetHexFile.ReadLine();

                        continue;
                    }
                    else 
                    {
                        // The type field is parsed as decimal here, so "00" gives 0. Records
                        // before the segment record, and records after it that are not type 00,
                        // are passed over.
                        if (foundSegmentTypeRecord && Int32.Parse(recordBuff.Substring(7, 2)) == 00)
                        {
                            // Sixteen is the data-record count for the default size of 256. Any
                            // extra record makes the file invalid.
                            if (recIndex > 16)
                            {
                                result = false;
                                break;
                            }

                            // Read_IHexRecord fills the record at recIndex in place, and a
                            // non-zero result counts as a rejected line.
                            if (IHEXParser.Read_IHexRecord(iHexRecordList[recIndex], recordBuff) != 0)
                            {
                                result = false;
                                break;
                            }

                            recIndex++;
                        }
                    }

                    recordBuff = presetHexFile.ReadLine();
                }
            }
            catch (Exception)
            {
                // Any parsing or I/O exception makes the file invalid. The finally block still
                // closes the reader.
                return false;
            }
            finally
            {
                if (presetHexFile != null)
                {
                    presetHexFile.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only for a record whose load offset, read as hex, is at most _presetSize,
        /// and whose count field, read as decimal, is 10. The hex count "10", meaning sixteen
        /// bytes, satisfies that test.
        /// </summary>
        private bool ShouldRecordBeSkipped(String recordBuff)
        {
            String bytecount = recordBuff.Substring(1, 2);
            String offset = recordBuff.Substring(3, 4);

            if (Int32.Parse(offset, System.Globalization.NumberStyles.HexNumber) <= _presetSize &&
                Int32.Parse(bytecount) == 10)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the same layout as the constructor, so a load starts from new records rather
        /// than the ones Save last filled.
        /// </summary>
        private void InitializeIHexRecordList()
        {
            if (iHexRecordList.Count > 0)
            {
                iHexRecordList.Clear();
            }

            // Uses the current _presetSegment, so the rebuilt segment record matches the one
            // IsHEXFileValid looks for.
            iHexRecordList.Add(IHEXParser.Create_IHexRecord(0, 04, String.Format("{0:X4}", _presetSegment)));

            for (int i = 0; i < _presetSize / 16; i++)
            {
                IHexRecord record = new IHexRecord((ushort)(i * 16), 0, 16);
                iHexRecordList.Add(record);
            }

            iHexRecordList.Add(IHEXParser.Create_IHexRecord(0, 01, ""));
        }
        #endregion
    }
}
