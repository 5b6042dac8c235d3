using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;

using JallaNix.Workspace.Configuration;

namespace JallaNix.XMLConfiguration {
    /// <summary>
    /// An XML configuration file held in memory. Settings is its root element; changes reach the
    /// file through Commit (the associated file) or Save (a given file, which becomes the
    /// associated one).
    /// </summary>
    public class Xmlconfig {
        private XmlDocument _document = null;
        private String _fileName = null;

        /// <summary>
        /// An empty configuration without a file; NewXml gives it its root element.
        /// </summary>
        public Xmlconfig() {
        }

        /// <summary>
        /// Loads the file; a missing file throws. Callers only load (create false).
        /// </summary>
        public Xmlconfig( String fileName, bool create ) {
            XmlDocument document = new XmlDocument();
            using( FileStream stream = new FileStream( fileName, FileMode.Open, FileAccess.Read ) ) {
                document.Load( stream );
            }
            _document = document;
            _fileName = fileName;
        }

        /// <summary>
        /// The root element of the document.
        /// </summary>
        public ConfigSetting Settings {
            get { return new ConfigSetting( _document.DocumentElement ); }
        }

        /// <summary>
        /// Replaces the document with an empty root element.
        /// </summary>
        public void NewXml( String rootElement ) {
            _document = new XmlDocument();
            _document.AppendChild( _document.CreateXmlDeclaration( "1.0", "utf-8", null ) );
            _document.AppendChild( _document.CreateElement( rootElement ) );
        }

        /// <summary>
        /// Writes the whole document to the associated file.
        /// </summary>
        public void Commit() {
            if( _fileName == null )
                throw new CaltetixConfigurationException( "Configuration has no file to commit to." );

            Write( _fileName );
        }

        /// <summary>
        /// Writes the whole document to fileName, which from then on is the associated file.
        /// </summary>
        public void Save( String fileName ) {
            Write( fileName );
            _fileName = fileName;
        }

        /// <summary>
        /// Removes, in memory, every element that has no text, no attributes and no child elements
        /// left, such as those that reading a missing setting creates.
        /// </summary>
        public void Clean() {
            Prune( _document.DocumentElement );
        }

        /// <summary>
        /// The folder of the associated file, ending with its separator.
        /// </summary>
        public String GetPath() {
            return _fileName.Substring( 0, SeparatorIndex() + 1 );
        }

        /// <summary>
        /// The name of the associated file without its folder.
        /// </summary>
        public String GetFile() {
            return _fileName.Substring( SeparatorIndex() + 1 );
        }

        private int SeparatorIndex() {
            return Math.Max( _fileName.LastIndexOf( '\\' ), _fileName.LastIndexOf( '/' ) );
        }

        private void Prune( XmlElement element ) {
            foreach( XmlNode child in new List<XmlNode>( element.ChildNodes.Cast<XmlNode>() ) ) {
                XmlElement childElement = child as XmlElement;
                if( childElement == null )
                    continue;

                Prune( childElement );
                if( !childElement.HasAttributes && childElement.InnerText.Length == 0 && childElement.SelectSingleNode( "*" ) == null )
                    element.RemoveChild( childElement );
            }
        }

        private void Write( String fileName ) {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding( false );

            try {
                using( FileStream stream = new FileStream( fileName, FileMode.Create, FileAccess.Write ) ) {
                    using( XmlWriter writer = XmlWriter.Create( stream, settings ) ) {
                        _document.Save( writer );
                    }
                }
            } catch( Exception e ) {
                throw new CaltetixConfigurationException( "Error writing configuration " + fileName + ": " + e.Message );
            }
        }
    }
}
