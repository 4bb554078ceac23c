using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;

namespace TLOEditor.Components.TLOData
{
  /// <summary>
  /// <para>
  /// !!!KLASSE ISt NICHT THREADSAFE, da Zustände in Serialize und Deserialize nicht Threadlokal verwaltet werden!!!
  /// </para>
  /// <para>
  /// Die Klasse dient zum Serialisieren von TLODataObjekten. Sie erkennt alle Klassen, welche mit dem Attribut TLOProperty annotiert sind
  /// und kann diese in einen gültigen Stream im TLOFormat konvertieren. Ein gültiger Stream für ein Display-Objekt sieht wie folgt aus:
  /// Display=
  /// {
  ///   Luminosity={Manual=0;Smart=False;Smin=0;Smax=0;Bmin=0;Bmax=0;Epsilon=0;}
  ///   Test=False;
  ///   Enable=True;
  /// }
  /// Die hier verwendeten Objekte sind also zugleich Objekte zur Bearbeitung und zum Lesen bzw. Schreiben.
  /// Generell wird versucht für alle Objekte ein TLOName zu finden um den genauen Bezug zum TLO herzustellen. Fehlt der TLOName so ist das Objekt ein
  /// Objekt welches in einer Liste von Objekten vorkommen kann. In diesem Fall darf die Klasse TLOProperty.NameableClass=true und die Klasse
  /// enthält eine Eigenschaft mit der Bezeichnung Name. Diese Eigenschaft ist vom typ String und muss öffentlich einsehabr also ein get / set haben.
  /// Sie wird ausgelesen und die Zeichenfolge durch dessen Wert ersetzt.
  /// </para>
  /// </summary>
  class TLODataSerializer
  {
    /// <summary>
    /// States of the character-driven reader in Deserialize; each loop pass handles one state and
    /// most states consume exactly one character.
    /// </summary>
    private enum READ_STATE
    {
      ReadName,
      IdentifyValue,
      ReadObject,
      ReadValue,
      Terminate,
      UnknownProperty
    }

    /// <summary>
    /// Checked one character at a time, so a name may only hold letters, digits and dots; the dot
    /// separates the TLOName from the Name of a nameable object.
    /// </summary>
    private readonly string NamePattern = @"^([a-zA-Z0-9\.]+)$";
    private readonly string ValuePattern = @"^[\w\W]+$";

    /// <summary>
    /// Shared across recursive Deserialize calls; a nested call returns on its closing brace and
    /// the caller compares both counts to know whether the outermost object is closed.
    /// </summary>
    private int _openingBracketCount;
    private int _closingBracketCount;

    private List<Type> _dataObjTypes;

    public System.Text.Encoding Encoding = System.Text.Encoding.UTF8;
    /// <summary>
    /// One-character buffer reused by ReadChar; together with the counters this is why one instance
    /// must not be used from two threads at once.
    /// </summary>
    private char[] _cBuff = new char[1];

    /// <summary>
    /// Echo of every character read so far, appended to exception messages so a format error shows
    /// how far parsing got.
    /// </summary>
    private StringBuilder _readedData = new StringBuilder();

    /// <summary>
    /// Konstruktor
    /// </summary>
    public TLODataSerializer()
    {
      // Only annotated classes in this namespace can be created from a TLOName at the top level of
      // a stream.
      _dataObjTypes = Assembly.GetExecutingAssembly().GetTypes()
        .Where(t => t.IsClass && t.Namespace == "TLOEditor.Components.TLOData")
        .Where(t => Attribute.GetCustomAttribute(t, typeof(TLOPropertyAttribute)) is TLOPropertyAttribute)
        .ToList();
    }

    /// <summary>
    /// Serialisiert ein Objekt im Stream. Der Objekttyp muss die TLOProporty annotaion haben.
    /// </summary>
    /// <param name="serializationStream">Der Stream</param>
    /// <param name="obj">Das zu Serialisierende Objekt</param>
    public void Serialize(Stream serializationStream, object obj)
    {
      StreamWriter wr = new StreamWriter(serializationStream, Encoding);
      Serialize(wr, obj);
      wr.Flush();
      // The stream is rewound so the caller can read the text just written without seeking; the
      // writer is not disposed, which would close the caller's stream.
      wr.BaseStream.Seek(0, SeekOrigin.Begin);
    }

    public void SerializeScalar(Stream serializationStream, object obj, PropertyInfo prop)
    {
      StreamWriter wr = new StreamWriter(serializationStream, Encoding);
      TLOPropertyAttribute tloProp = (TLOPropertyAttribute)Attribute.GetCustomAttribute(prop, typeof(TLOPropertyAttribute));
      if (tloProp == null)
        throw new InvalidOperationException("Not a TLOProperty " + prop.DeclaringType.FullName + "." + prop.Name);
      SerializeObjectProperty(wr, obj, prop);
      wr.Flush();
      wr.BaseStream.Seek(0, SeekOrigin.Begin);
    }

    /// <summary>
    /// Die eigentliche Methode zum Serialisieren, welche von Serializa(Stream, object) abgerufen wird
    /// </summary>
    /// <param name="wr">Objekt mit Eigenschaft BaseStream</param>
    /// <param name="obj">Das zu Serialisierende Objekt</param>
    private void Serialize(StreamWriter wr, object obj)
    {
      // A list is written as its elements back to back, with no surrounding name or braces.
      if (obj is IEnumerable<object>)
      {
        foreach (object curData in (obj as IEnumerable<object>))
          Serialize(wr, curData);
      }
      else
      {
        TLOPropertyAttribute classAttr = (TLOPropertyAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(TLOPropertyAttribute));
        if (classAttr == null)
          return;
        // An object without a TLOName can only be written if it is nameable, since otherwise it
        // would have no name in front of the "=".
        if (classAttr.TLOName == "" && (classAttr.NameableClass == false))
          return;
        SerializeObjectName(wr, obj);
        wr.Write("=");
        wr.Write("{");
        PropertyInfo[] propInfos = obj.GetType().GetProperties();
        foreach (PropertyInfo propInfo in propInfos)
          SerializeObjectProperty(wr, obj, propInfo);
        wr.Write("}");
      }
    }

    /// <summary>
    /// Serialisiert den Namen des TLO-Objektes
    /// </summary>
    /// <param name="wr">StreamWriter</param>
    /// <param name="obj">Das Objekt welches serialisiert wird</param>
    private void SerializeObjectName(StreamWriter wr, object obj)
    {
      TLOPropertyAttribute classAttr = (TLOPropertyAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(TLOPropertyAttribute));
      PropertyInfo[] pInfos = obj.GetType().GetProperties();
      // For a nameable class with TLOName "Text" and Name "T1" the written name is "Text.T1";
      // without a TLOName it is just "T1".
      if (classAttr.TLOName != "")
        wr.Write(classAttr.TLOName);
      if (classAttr.NameableClass)
      {
        if (classAttr.TLOName != "")
          wr.Write(".");
        PropertyInfo nameProp = null;
        foreach (PropertyInfo pInfo in pInfos)
        {
          if (pInfo.Name == "Name")
          {
            nameProp = pInfo;
            break;
          }
        }
        if (nameProp == null)
          throw new System.InvalidOperationException("Missing Property Name for Nameable Type " + obj.GetType().FullName);
        if (nameProp.PropertyType != typeof(string))
          throw new System.InvalidOperationException("Invalid Propertytype for Property Name of Nameable Type " + obj.GetType().FullName);
        string name = (string)nameProp.GetValue(obj);
        wr.Write(name);
      }
    }

    /// <summary>
    /// Serialisiert Eigenschaften von TLO-Objekte
    /// </summary>
    /// <param name="wr">StreamWriter</param>
    /// <param name="obj">Das Objekt welche die Eigenschaft managed</param>
    /// <param name="propInfo">Property Info</param>
    private void SerializeObjectProperty(StreamWriter wr, object obj, PropertyInfo propInfo)
    {
      TLOPropertyAttribute propAttribute = (TLOPropertyAttribute)Attribute.GetCustomAttribute(propInfo, typeof(TLOPropertyAttribute));
      if (propAttribute == null)
        return;

      // Only int, bool and string are written as scalar values; every other property type is
      // written as a nested braced block.
      if (propInfo.PropertyType == typeof(int))
      {
        string propName = propAttribute.TLOName != "" ? propAttribute.TLOName : propInfo.Name;
        wr.Write(propName);
        wr.Write("=");
        int val = (int)propInfo.GetValue(obj);
        if (!propAttribute.HexProp)
          wr.Write(val);
        else
        {
          // X2 pads to at least two hex digits, so 10 becomes "0x0A" and 300 becomes "0x12C";
          // SetPropertyValue reads the 0x prefix back as base 16.
          string hexVal = String.Format("0x{0:X2}", val);
          wr.Write(hexVal);
        }
        wr.Write(";");
      }
      else if (propInfo.PropertyType == typeof(bool))
      {
        string propName = propAttribute.TLOName != "" ? propAttribute.TLOName: propInfo.Name;
        wr.Write(propName);
        wr.Write("=");
        bool val = (bool)propInfo.GetValue(obj);
        // Writes "True" or "False", which bool.TryParse accepts again on reading.
        wr.Write(val);
        wr.Write(";");
      }
      else if (propInfo.PropertyType == typeof(string))
      {
        string propName = propAttribute.TLOName != "" ? propAttribute.TLOName : propInfo.Name;
        wr.Write(propName);
        wr.Write("=");
        string val = (string)propInfo.GetValue(obj);
        // Quoting is needed for values holding separators; backslashes and quotes inside are
        // escaped with a backslash, and the reader strips the pair of quotes and the escapes.
        if (propAttribute.TLOStringProp)
          val = "\"" + Regex.Replace(val ?? "", @"[\\""]", @"\$0") + "\"";
        wr.Write(val);
        wr.Write(";");
      }
      else
      {
        // obj is replaced by the property value, so nested properties are read from the child
        // object; a null value here throws.
        obj = propInfo.GetValue(obj);
        string propName = propAttribute.TLOName != "" ? propAttribute.TLOName : propInfo.Name;
        wr.Write(propName);
        wr.Write("=");
        wr.Write("{");
        if (!(obj is IEnumerable<object>))
        {
          PropertyInfo[] pInfos = obj.GetType().GetProperties();
          foreach (PropertyInfo pInfo in pInfos)
            SerializeObjectProperty(wr, obj, pInfo);
        }
        else
        {
          foreach (object val in (obj as IEnumerable<object>))
            Serialize(wr, val);
        }
        wr.Write("}");
      }
    }

    /// <summary>
    /// Deserialisiert einen Datenstrom in ein Objekt mit der Annotation TLOProperty. Ist className angegeben, wird ein Objekt dieses Typs erstellt,
    /// ansonsten wird der Typ anhand des TLONamens ermittelt.
    /// </summary>
    /// <param name="serializationStream">Serialisierte Stream</param>
    /// <param name="className">Bei != "" wird dieser Klassenname referenziert</param>
    /// <param name="parentDataObj">Objekt, in welches die Eigenschaften gelesen werden</param>
    public object Deserialize(Stream serializationStream, string className = "", object parentDataObj = null)
    {
      if (className == null)
        className = "";
      // Counters and the echo buffer are reset only in this public entry point, because the
      // private overload recurses and must share them.
      _openingBracketCount = 0;
      _closingBracketCount = 0;
      _readedData.Clear();
      StreamReader rd = new StreamReader(serializationStream, Encoding);
      object retData = Deserialize(rd, className, parentDataObj);
      _readedData.Clear();
      return retData;
    }

    /// <summary>
    /// Liest ein Objekt samt seinen Eigenschaften aus dem Stream.
    /// </summary>
    /// <param name="rd"></param>
    /// <param name="className">Bei != "" wird dieser Klassenname referenziert</param>
    /// <param name="parentDataObj"></param>
    /// <returns></returns>
    private object Deserialize(StreamReader rd, string className = "", object parentDataObj = null)
    {
      int stringCntForName = 0;
      int bracketCntForName = 0;
      int closingBracketCntForName = 0;
      int stringsCnt = 0;
      string propName = "";
      StringBuilder name = new StringBuilder();
      StringBuilder val = new StringBuilder();
      object curDataObj = null;
      PropertyInfo propInfo = null;
      READ_STATE readState = READ_STATE.ReadName;
      bool readingName = false;
      bool ignoreCaptured = false;
      bool escCharDetected = false;
      char c = ' ';
      while (!rd.EndOfStream)
      {
        switch(readState)
        {
          case READ_STATE.ReadName:
            c = ReadChar(rd);
            if (readingName == false && IsIgnoreChar(c))
              break;
            if (c == '=')
            {
              readingName = false;
              ignoreCaptured = false;
              propName = GetNameFromTLONamespace(name.ToString());
              // The first name in the stream is the root object; later names are looked up as its
              // properties.
              if (parentDataObj == null) // Muss das erste Objekt sein, Referenz wird am Ende des Tages hier für deserialize Rückgabe zurückgegeben
              {
                readState = READ_STATE.IdentifyValue;
                if (className != "")
                {
                  parentDataObj = CreateObjectFromTypeName(className);
                }
                else
                {
                  // The lookup uses only the part after the last dot, so "Display" and "X.Display"
                  // both create TLODisplay.
                  parentDataObj = CreateObjectFromTLOName(propName);
                }
                curDataObj = parentDataObj;
              }
              else
              {
                propInfo = GetPropertyInfo(parentDataObj, propName);
                if (propInfo != null)
                {
                  readState = READ_STATE.IdentifyValue;
                  // The property is assigned a fresh instance before its value is read, so a
                  // nested block fills a new object rather than the old one.
                  curDataObj = CreatePropertyDataObject(parentDataObj, propInfo);
                }
                else
                {
                  // Unknown names are skipped with their whole value, including nested braces,
                  // instead of failing.
                  readState = READ_STATE.UnknownProperty;
                }
              }
              break;
            }
            // A closing brace before any name ends the current nested object and hands control
            // back to the caller's ReadObject state.
            if (c == '}' && readingName == false) // Properties sind zuende, wir haben eingrückt also die inwendige eines Propertys gelesen
            {
              _closingBracketCount++;
              return parentDataObj;
            }
            if (IsIgnoreChar(c) && name.Length == 0)
              break;
            readingName = true;
            // Whitespace after a name is allowed, but once it has been seen only more whitespace
            // may follow before the "=".
            if (IsIgnoreChar(c) && name.Length > 0)
              ignoreCaptured = true;
            if (ignoreCaptured == false)
            {
              name.Append(c);
              //Zeichen Pattern-Prüfung
              if (Regex.IsMatch(new String(new char[] { c }), NamePattern) == false)
                throw new InvalidOperationException("Invalid Name " + name.ToString() + "\r\n" + _readedData.ToString());
            }
            else
            {
              if (IsIgnoreChar(c) == false)
                throw new InvalidOperationException("Invalid Format \r\n" + _readedData.ToString());
            }
            break;
          case READ_STATE.IdentifyValue:
            c = ReadChar(rd);
            if (IsIgnoreChar(c))
              break;
            if (c == '{')
            {
              _openingBracketCount++;
              readState = READ_STATE.ReadObject;
            }
            else if (c == ';')
            {
              readState = READ_STATE.Terminate;
            }
            else
            {
              readState = READ_STATE.ReadValue;
              // A leading backslash is dropped from the value, and the next state will not count
              // the following quote.
              if (c != '\\')
                val.Append(c);
              if (c == '"')
                stringsCnt++;

              // Zeichen Pattern-Prüfung
              if (Regex.IsMatch(new String(new char[] { c }), ValuePattern) == false)
                throw new InvalidOperationException("Invalid Value " + val.ToString() + "\r\n" + _readedData.ToString());
            }
            break;
          case READ_STATE.ReadObject: // Öffnende Klammer erkannt, inneres Objekt lesen
            // The nested call fills curDataObj and returns after consuming the matching closing
            // brace.
            Deserialize(rd, "", curDataObj);
            readState = READ_STATE.ReadName;
            name.Clear();
            val.Clear();
            // Equal counts mean the outermost block has closed, so the root object is complete.
            if (_openingBracketCount == _closingBracketCount)
              return parentDataObj; //Fertig nach inwendiger Sichtung
            break;
          case READ_STATE.ReadValue: // Ende wird überprüft auf " welche nicht zum Value gehört oder ;, was zum Ende des Values führt
            // Records whether the previous character was a backslash that was not itself escaped,
            // before reading the next one.
            escCharDetected = c == '\\' && !escCharDetected;
            c = ReadChar(rd);
            if (c == ';')
            {
              // A semicolon ends the value only outside quotes, i.e. after zero or two quote
              // characters.
              if ((stringsCnt == 0) || ((stringsCnt % 2) == 0))
              {
                readState = READ_STATE.ReadName;
                string v = val.ToString().Trim();
                // One outer pair is removed, so "\"\"" gives an empty string, and each backslash
                // escape inside it gives the escaped character.
                if (!String.IsNullOrEmpty(v) && v[0] == '"' && v[v.Length - 1] == '"' && v.Length >= 2)
                  v = Regex.Replace(v.Substring(1, v.Length - 2), @"\\([\s\S])", "$1");
                SetPropertyValue(propInfo, parentDataObj, v);
                name.Clear();
                val.Clear();
                stringsCnt = 0;
                ignoreCaptured = false;
                continue;
              }
            }
            if (c == '"' && !escCharDetected)
              stringsCnt++;
            // At most one quoted section per value; a third unescaped quote is rejected.
            if (stringsCnt > 2)
              throw new InvalidOperationException("Invalid Value \r\n" + _readedData.ToString());
            // A quote may only appear if the value began with a quote, so abc"d is rejected.
            if (c == '"' && stringsCnt > 0 && val.Length > 0 && val[0] != '"')
              throw new InvalidOperationException("Invalid Value \r\n" + _readedData.ToString());
            // Whitespace outside quotes ends the captured value; after it only whitespace or the
            // terminating semicolon may follow.
            if (IsIgnoreChar(c) && val.Length != 0 && stringsCnt != 1)
              ignoreCaptured = true;
            if (ignoreCaptured == false)
            {
              val.Append(c);
              if (c != '"' && stringsCnt >= 2)
                throw new InvalidOperationException("Invalid Value \r\n" + _readedData.ToString());
              //Zeichen Pattern-Prüfung
              if (Regex.IsMatch(new String(new char[] { c }), ValuePattern) == false)
                throw new InvalidOperationException("Invalid Value " + val.ToString() + "\r\n" + _readedData.ToString());
            }
            else
            {
              if (IsIgnoreChar(c) == false)
                throw new InvalidOperationException("Invalid Value \r\n" + _readedData.ToString());
            }
            break;
          case READ_STATE.Terminate:
            readState = READ_STATE.ReadName;
            name.Clear();
            val.Clear();
            stringCntForName = 0;
            bracketCntForName = 0;
            closingBracketCntForName = 0;
            break;
          case READ_STATE.UnknownProperty:
            // Bei unbekannten Properties muss die Verschachtelung im Stream beurteilt werden, ohne dass die read state auf read value geändert wird
            escCharDetected = c == '\\' && !escCharDetected;
            c = ReadChar(rd);
            if (IsIgnoreChar(c) == false)
            {
              // Braces inside quotes are not counted, so a skipped value like "{" does not
              // unbalance the nesting.
              if (c == '{' && (stringCntForName == 0 || stringCntForName % 2 == 0))
              {
                bracketCntForName++;
                _openingBracketCount++;
              }
              else if (c == '}' && (stringCntForName == 0 || stringCntForName % 2 == 0))
              {
                closingBracketCntForName++;
                _closingBracketCount++;
              }
              else if (c == '"' && !escCharDetected)
                stringCntForName++;
              bool closingIdentified = (c == ';' && (stringCntForName == 0 || stringCntForName % 2 == 0));
              // A skipped block ends when its braces balance; a skipped scalar ends at its
              // semicolon.
              if (bracketCntForName > 0 && bracketCntForName == closingBracketCntForName)
                readState = READ_STATE.Terminate;
              if (closingIdentified && bracketCntForName == closingBracketCntForName)
                readState = READ_STATE.Terminate;
            }
            break;
        }
      }
      // Reaching the end of the stream with unbalanced braces or a value still open is a format
      // error.
      if (_openingBracketCount != _closingBracketCount)
        throw new InvalidOperationException("Invalid Format\r\n" + _readedData.ToString());
      if (readState != READ_STATE.ReadName) // Ungültiger Streaminhalt?
        throw new InvalidOperationException("Invalid Format\r\n" + _readedData.ToString());
      return parentDataObj;
    }

    private string GetNameFromTLONamespace(string val)
    {
      int indexOfLastDot = val.LastIndexOf('.');
      // Keeps the text after the last dot: "Text.T1" becomes "T1". A leading dot at index 0 is not
      // stripped.
      if (indexOfLastDot > 0)
        val = val.Substring(indexOfLastDot + 1, (val.Length - (indexOfLastDot + 1)));
      return val;
    }

    private bool IsIgnoreChar(char c)
    {
      return (c == ' ' || c == '\r'|| c == '\n' || c == '\t');
    }

    private PropertyInfo GetPropertyInfo(object dataObj, string propName)
    {
      PropertyInfo propInfo = null;
      // Lists are allowed without an annotation; any other unannotated type cannot hold
      // properties.
      TLOPropertyAttribute tloName = (TLOPropertyAttribute)Attribute.GetCustomAttribute(dataObj.GetType(), typeof(TLOPropertyAttribute));
      if (tloName == null)
        if (!(dataObj is System.Collections.IList))
          throw new InvalidOperationException("Can't get property " + propName + " from type " + dataObj.GetType() + "\r\n" + _readedData.ToString());
      foreach (PropertyInfo pInfo in dataObj.GetType().GetProperties())
      {
        tloName = (TLOPropertyAttribute)Attribute.GetCustomAttribute(pInfo, typeof(TLOPropertyAttribute));
        if (tloName != null)
        {
          if (tloName.TLOName != "")
          {
            // A TLOName is matched ignoring case, while a plain property name must match exactly.
            if (tloName.TLOName.ToLower() != propName.ToLower())
              continue;
            propInfo = pInfo;
            break;
          }
          else if (pInfo.Name == propName)
          {
            propInfo = pInfo;
            break;
          }
        }
      }
      return propInfo;
    }

    private object CreatePropertyDataObject(object obj, PropertyInfo propInfo)
    {
      object dataObj;
      // string has no parameterless constructor, so it gets an empty string instead of
      // Activator.CreateInstance.
      if (propInfo.PropertyType == typeof(string))
        dataObj = "";
      else
        dataObj = Activator.CreateInstance(propInfo.PropertyType);
      propInfo.SetValue(obj, dataObj);
      return dataObj;
    }

    private object CreateObjectFromTypeName(string typeName)
    {
      // Type.GetType needs an assembly-qualified name unless the type is in the calling assembly
      // or mscorlib.
      Type t = Type.GetType(typeName);
      if (t == null)
        throw new InvalidOperationException("Missing Type: " + typeName);
      return Activator.CreateInstance(t);
    }

    private object CreateObjectFromTLOName(string tloName)
    {
      // If several types share a TLOName ignoring case, the first found is created.
      List<Type> t = _dataObjTypes.Where(t1 => ((TLOPropertyAttribute)Attribute.GetCustomAttribute(t1, typeof(TLOPropertyAttribute))).TLOName.ToLower() == tloName.ToLower()).ToList();
      if (t.Count == 0)
        throw new InvalidOperationException("Missing Type for Objectname: " + tloName);
      return Activator.CreateInstance(t[0]);
    }

    private char ReadChar(StreamReader rd)
    {
      // Read's return value is ignored; at end of stream the previous character stays in the
      // buffer and is returned again.
      rd.Read(_cBuff, 0, 1);
      char c = _cBuff[0];
      _readedData.Append(c);
      return c;
    }

    private void SetPropertyValue(PropertyInfo propInfo, object obj, string value)
    {
      if (propInfo.PropertyType == typeof(int))
      {
        int radix = IsHexVal(value) ? 16 : 10;
        try
        {
          // Convert.ToInt32 with base 16 accepts the 0x prefix, so "0x0A" gives 10; values out of
          // int range or with wrong characters throw.
          int i = Convert.ToInt32(value, radix);
          propInfo.SetValue(obj, i);
        } 
        catch (Exception)
        {
          throw new InvalidOperationException("Value type mismatch " + value + "\r\nProperty " + propInfo.Name + "\r\nType int expected\r\n" + _readedData.ToString());
        }
      }
      else if (propInfo.PropertyType == typeof(bool))
      {
        bool i;
        if (bool.TryParse(value, out i))
          propInfo.SetValue(obj, i);
        else
          throw new InvalidOperationException("Value type mismatch " + value + "\r\nProperty " + propInfo.Name + "\r\nType bool expected\r\n" + _readedData.ToString());
      }
      else if (propInfo.PropertyType == typeof(string))
      {
        propInfo.SetValue(obj, value);
      }
      else
        throw new InvalidOperationException("Value type mismatch " + value + "\r\nProperty " + propInfo.Name + "\r\nType not suppeorted\r\n" + _readedData.ToString());
    }

    private bool IsHexVal(string val)
    {
      if (val == null)
        return false;
      // Only the form 0x followed by hex digits counts as hex; "0A" or "x0A" are read as decimal
      // and fail.
      return Regex.IsMatch(val, @"^0[xX][\da-fA-F]+$");
    }
  }
}
