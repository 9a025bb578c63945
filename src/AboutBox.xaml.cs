using System;
using System.Reflection;
using System.Windows;

namespace CydeRix
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml: the program's title and version, read from its
    /// assembly. The OK button, a cancel button, closes the dialog.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            Assembly assembly = Assembly.GetExecutingAssembly();
            textTitle.Text = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute))).Title;
            textVersion.Text = "Version " + assembly.GetName().Version;
        }
    }
}
