using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Xml;

namespace CydeRix
{
    /// <summary>
    /// One position of a slot's mode sequence: the chosen mode and its value, and the names that
    /// their combo boxes offer.
    /// </summary>
    class Mode : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Impelementation Details

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Mode Implementation Details

        private ObservableCollection<String> _modeNamesCollection = new ObservableCollection<string>();

        public ObservableCollection<String> modeNamesCollection
        {
            get
            {
                return _modeNamesCollection;
            }
        }

        private ObservableCollection<String> _modeValuesCollection = new ObservableCollection<string>();

        public ObservableCollection<String> modeValuesCollection
        {
            get
            {
                return _modeValuesCollection;
            }
        }

        private String _selectedName;

        /// <summary>
        /// Every assignment, even of the name already held, refills modeValuesCollection from the
        /// catalogue: NormeviaSettings clears that list and then sets the same name back.
        /// </summary>
        public String selectedName
        {
            get
            {
                return _selectedName;
            }

            set
            {
                _selectedName = value;

                _modeValuesCollection.Clear();

                if (!String.IsNullOrEmpty(value))
                {
                    // A mode's values are its own values/value nodes or, when its values node
                    // carries a collection attribute, that collection's values.
                    XmlDocument aXML = Application.Current.Properties["aXML"] as XmlDocument;
                    XmlNode valuesNode = aXML.SelectSingleNode("/root/modes/mode[@name=" + Utilities.GetXpathString(value) + "]/values");

                    if (valuesNode != null)
                    {
                        XmlNodeList valuesList = (valuesNode.Attributes["collection"] == null) ? valuesNode.SelectNodes("value") : aXML.SelectNodes("/root/value_collections/collection[@id=" + Utilities.GetXpathString(valuesNode.Attributes["collection"].Value) + "]/value");

                        foreach (XmlNode valueNode in valuesList)
                        {
                            if (valueNode.Attributes["name"] != null)
                            {
                                _modeValuesCollection.Add(valueNode.Attributes["name"].Value);
                            }
                        }
                    }
                }

                isValueEnabled = _modeValuesCollection.Count > 0;
                OnPropertyChanged("selectedName");
            }
        }

        private String _selectedValue;

        public String selectedValue
        {
            get
            {
                return _selectedValue;
            }

            set
            {
                _selectedValue = value;
                OnPropertyChanged("selectedValue");
            }
        }

        private bool _isValueEnabled;

        public bool isValueEnabled
        {
            get
            {
                return _isValueEnabled;
            }

            set
            {
                _isValueEnabled = value;
                OnPropertyChanged("isValueEnabled");
            }
        }

        #endregion

        /// <summary>
        /// A new position starts with no choice. It offers each mode of the slot that the
        /// controller supports, other than otherSlotModeName, the mode chosen at this position in
        /// the other slot; with no controller chosen yet (controllerModes null) it offers none.
        /// </summary>
        public Mode(int index, string otherSlotModeName, ObservableCollection<Mode> modesCollection, int slot, List<string> slotModes, List<string> controllerModes, bool isValueEnabled)
        {
            if (controllerModes != null)
            {
                foreach (String modeName in slotModes)
                {
                    if (controllerModes.Contains(modeName) && modeName != otherSlotModeName)
                    {
                        _modeNamesCollection.Add(modeName);
                    }
                }
            }

            _isValueEnabled = isValueEnabled;
        }
    }
}
