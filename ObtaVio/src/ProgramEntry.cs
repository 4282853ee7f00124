/*
 * Holds the settings for one program entry (name, path, Windows version, graphics library, enabled
 * flag and backup details) and writes or reads them as a ProgramEntry XML element. Setting
 * WindowsVersion rebuilds the list of libraries allowed for that version, and setting GraphicAPI
 * rebuilds the list of OS versions allowed for that library, so each choice narrows the other's
 * options. FromNode starts from a default entry and assigns through the same setters, so the lists
 * follow the loaded values. BackupCreated and BackupFileName are not written to or read from XML.
 */
namespace ObtaVio {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Windows.Forms;

    /// <summary>
    ///  ProgramEntry
    /// </summary>
    public class ProgramEntry {

        /// <summary>
        /// Backing fields let the property setters refresh the matching list each time a value
        /// changes.
        /// </summary>
        private OSVersion mWindowsVersion;
        private GraphicalLibrary mGraphicLibrary;

        /// <summary>
        /// Member names are stored as text in XML and parsed back by name, so renaming a member
        /// stops saved entries from loading.
        /// </summary>
        public enum OSVersion {
            Win32 = 0, Win64
        }

        public enum GraphicalLibrary {
            OpenGL = 0, DirectX8, DirectX9
        }

        #region Properties
        public string Name { get; set; }
        public string Path { get; set; }

        public OSVersion WindowsVersion {
            get {
                return mWindowsVersion;
            }
            // The new value is not checked against AvailableOS; the setter only recomputes the
            // library list.
            set {
                mWindowsVersion = value;

                // Update the available graphic libraries.
                setAvailableLibs();
            }
        }
        public List<OSVersion> AvailableOS { get; private set; }

        public GraphicalLibrary GraphicAPI {
            get {
                return mGraphicLibrary;
            }
            set {
                mGraphicLibrary = value;
                setAvailableOS();
            }
        }
        public List<GraphicalLibrary> AvailableGraphicLibraries { get; private set; }

        public bool Enabled { get; set; }
        public bool BackupCreated { get; set; }
        public string BackupFileName { get; set; }
        #endregion

        /// <summary>
        /// The lists must exist before the setters run, because the setters clear and refill them.
        /// Afterwards Win32 offers all three libraries and OpenGL offers both OS versions.
        /// </summary>
        public ProgramEntry() {
            // Initialize default values.
            Enabled = false;
            BackupCreated = false;

            AvailableOS = new List<OSVersion>();
            AvailableOS.Add(OSVersion.Win32);
            AvailableOS.Add(OSVersion.Win64);

            AvailableGraphicLibraries = new List<GraphicalLibrary>();
            AvailableGraphicLibraries.Add(GraphicalLibrary.OpenGL);
            AvailableGraphicLibraries.Add(GraphicalLibrary.DirectX8);
            AvailableGraphicLibraries.Add(GraphicalLibrary.DirectX9);

            WindowsVersion = OSVersion.Win32;
            GraphicAPI = GraphicalLibrary.OpenGL;
        }



        /// <summary>
        /// Builds the element with the parent's OwnerDocument, so parentNode must belong to a
        /// document. Enabled is written as "True" or "False".
        /// </summary>
        public void AppendToXml(XmlNode parentNode) {
            //
            // <ProgramEntry Name="Program Foo" Path="C:\" WindowsVersion="Win32" GraphicAPI="DirectX8" Enabled="True"/>
            //

            XmlNode node = parentNode.OwnerDocument.CreateElement("ProgramEntry");

            XmlAttribute attrib = parentNode.OwnerDocument.CreateAttribute("Name");
            attrib.InnerText = Name;
            node.Attributes.Append(attrib);

            attrib = parentNode.OwnerDocument.CreateAttribute("Path");
            attrib.InnerText = Path;
            node.Attributes.Append(attrib);

            attrib = parentNode.OwnerDocument.CreateAttribute("WindowsVersion");
            attrib.InnerText = WindowsVersion.ToString();
            node.Attributes.Append(attrib);

            attrib = parentNode.OwnerDocument.CreateAttribute("GraphicAPI");
            attrib.InnerText = GraphicAPI.ToString();
            node.Attributes.Append(attrib);

            attrib = parentNode.OwnerDocument.CreateAttribute("Enabled");
            attrib.InnerText = Enabled.ToString();
            node.Attributes.Append(attrib);

            parentNode.AppendChild(node);
        
        }

        /// <summary>
        /// Attributes that are absent keep the constructor defaults: Win32, OpenGL, disabled.
        /// Enum.Parse throws on an unknown name, and Convert.ToBoolean throws on text other than
        /// true or false.
        /// </summary>
        public static ProgramEntry FromNode(XmlNode node) {
            ProgramEntry entry = new ProgramEntry();

            if (node.Attributes["Name"] != null) {
                entry.Name = node.Attributes["Name"].InnerText;
            }

            if (node.Attributes["Path"] != null) {
                entry.Path = node.Attributes["Path"].InnerText;
            }

            if (node.Attributes["WindowsVersion"] != null) {
                entry.WindowsVersion = (OSVersion)Enum.Parse(typeof(OSVersion),
                node.Attributes["WindowsVersion"].InnerText);
            }

            // GraphicAPI is set after WindowsVersion, so AvailableOS ends up reflecting the
            // library. For example, GraphicAPI="DirectX8" leaves AvailableOS as just Win32.
            if (node.Attributes["GraphicAPI"] != null) {
                entry.GraphicAPI = (GraphicalLibrary)Enum.Parse(
                    typeof(GraphicalLibrary), node.Attributes["GraphicAPI"].InnerText);
            }

            if (node.Attributes["Enabled"] != null) {
                entry.Enabled = Convert.ToBoolean(node.Attributes["Enabled"].InnerText);
            }

            return entry;
        }

        #region Private Methods
        /// <summary>
        /// Win32 is always offered; Win64 is added only for OpenGL or DirectX9, so DirectX8 yields
        /// a single entry.
        /// </summary>
        private void setAvailableOS() {
            AvailableOS.Clear();
            AvailableOS.Add(OSVersion.Win32);
            if (mGraphicLibrary == GraphicalLibrary.OpenGL ||
                mGraphicLibrary == GraphicalLibrary.DirectX9) {
                AvailableOS.Add(OSVersion.Win64);
            }
        }

        /// <summary>
        /// Win32 allows all three libraries; Win64 drops DirectX8. A value matching neither branch
        /// leaves the list empty.
        /// </summary>
        private void setAvailableLibs() {
            AvailableGraphicLibraries.Clear();
            if (mWindowsVersion == OSVersion.Win32) {
                AvailableGraphicLibraries.Add(GraphicalLibrary.OpenGL);
                AvailableGraphicLibraries.Add(GraphicalLibrary.DirectX8);
                AvailableGraphicLibraries.Add(GraphicalLibrary.DirectX9);
            }
            else if (mWindowsVersion == OSVersion.Win64) {
                AvailableGraphicLibraries.Add(GraphicalLibrary.OpenGL);
                AvailableGraphicLibraries.Add(GraphicalLibrary.DirectX9);
            }
        }
        #endregion
    }
}
