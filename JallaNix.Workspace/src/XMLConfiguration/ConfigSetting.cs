using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace JallaNix.XMLConfiguration {
    /// <summary>
    /// One element of an Xmlconfig. The indexer takes a path of element names separated by "/";
    /// missing elements on the path are created, and a last name ending in "##" always appends a
    /// new element of that name.
    /// </summary>
    public class ConfigSetting {
        private const String NEW_CHILD = "##";

        private XmlElement _element;

        public ConfigSetting( XmlElement element ) {
            _element = element;
        }

        public ConfigSetting this[ String path ] {
            get {
                XmlElement current = _element;
                foreach( String part in path.Split( '/' ) ) {
                    if( part.Length == 0 )
                        continue;

                    if( part.EndsWith( NEW_CHILD ) ) {
                        current = (XmlElement)current.AppendChild( current.OwnerDocument.CreateElement( part.Substring( 0, part.Length - NEW_CHILD.Length ) ) );
                    } else {
                        XmlElement child = FirstChild( current, part );
                        if( child == null )
                            child = (XmlElement)current.AppendChild( current.OwnerDocument.CreateElement( part ) );
                        current = child;
                    }
                }
                return new ConfigSetting( current );
            }
        }

        /// <summary>
        /// The element name.
        /// </summary>
        public String Name {
            get { return _element.Name; }
        }

        /// <summary>
        /// The element text; "" when there is none. Setting null stores an empty element.
        /// </summary>
        public String Value {
            get { return _element.InnerText; }
            set { _element.InnerText = value ?? ""; }
        }

        /// <summary>
        /// Throws FormatException when the text is not an integer.
        /// </summary>
        public int IntValue {
            get { return int.Parse( Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture ); }
            set { Value = value.ToString( CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Throws FormatException when the text is not a number.
        /// </summary>
        public double DoubleValue {
            get { return double.Parse( Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Throws FormatException unless the text is "true" or "false" in any case.
        /// </summary>
        public bool BoolValue {
            get { return bool.Parse( Value.Trim() ); }
        }

        /// <summary>
        /// The integer value, or defaultValue when the text is missing or not an integer.
        /// </summary>
        public int ValueToInt( int defaultValue ) {
            int val;
            if( int.TryParse( Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out val ) )
                return val;

            return defaultValue;
        }

        /// <summary>
        /// The direct children with this name, in document order. Nothing is created.
        /// </summary>
        public IList<ConfigSetting> GetNamedChildren( String name ) {
            List<ConfigSetting> children = new List<ConfigSetting>();
            foreach( XmlNode child in _element.ChildNodes ) {
                if( child is XmlElement && child.Name == name )
                    children.Add( new ConfigSetting( (XmlElement)child ) );
            }
            return children;
        }

        /// <summary>
        /// Removes every child element; the element itself stays.
        /// </summary>
        public void RemoveChildren() {
            List<XmlNode> children = new List<XmlNode>();
            foreach( XmlNode child in _element.ChildNodes ) {
                if( child is XmlElement )
                    children.Add( child );
            }
            foreach( XmlNode child in children )
                _element.RemoveChild( child );
        }

        /// <summary>
        /// Throws ApplicationException when the element has no such attribute.
        /// </summary>
        public String GetAttributeValue( String name ) {
            if( !_element.HasAttribute( name ) )
                throw new ApplicationException( "Configuration Error: " + _element.Name + " has no attribute " + name );

            return _element.GetAttribute( name );
        }

        public void SetAttributeValue( String name, String value ) {
            _element.SetAttribute( name, value );
        }

        private static XmlElement FirstChild( XmlElement parent, String name ) {
            foreach( XmlNode child in parent.ChildNodes ) {
                if( child is XmlElement && child.Name == name )
                    return (XmlElement)child;
            }
            return null;
        }
    }
}
