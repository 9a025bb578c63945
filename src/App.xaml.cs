using System;
using System.IO;
using System.Windows;
using System.Xml;

namespace CydeRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The catalogue comes first: NormeviaSettings' constructor reads "aXML", and Window1,
            // opened through StartupUri after this handler, reads "aNormeviaSettings".
            XmlDocument aXML = new XmlDocument();
            aXML.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"));
            Properties["aXML"] = aXML;

            Properties["aNormeviaSettings"] = new NormeviaSettings();
        }
    }
}
