using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.CommandUpdate.Query
{
  /// <summary>
  /// Display text of a catalog or report element: the text is written as CDATA and the
  /// optional "language" attribute is left out when Language is null.
  /// </summary>
  public class CDataString : IXmlSerializable
  {
    public CDataString()
    {
    }

    public CDataString(string value)
    {
      Value = value;
    }

    public string Value = String.Empty;

    public string Language = "en";

    public static explicit operator string(CDataString cds)
    {
      return cds == null ? null : cds.Value;
    }

    public static implicit operator CDataString(string value)
    {
      return new CDataString(value);
    }

    public override string ToString()
    {
      return Value ?? String.Empty;
    }

    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    void IXmlSerializable.ReadXml(XmlReader reader)
    {
      Language = reader.GetAttribute("language");
      Value = reader.ReadElementContentAsString();
    }

    void IXmlSerializable.WriteXml(XmlWriter writer)
    {
      if (Language != null)
      {
        writer.WriteAttributeString("language", Language);
      }
      writer.WriteCData(Value ?? String.Empty);
    }
  }
}
