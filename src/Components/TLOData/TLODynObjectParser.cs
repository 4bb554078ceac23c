/*
 * Splits text of the form {Name={...} Name={...}} into name/value pairs, keeping each value as the
 * raw braced text of one object. GetDynamicObjectsData wraps the string in an in-memory UTF-8
 * reader and skips everything before the first opening brace. It then alternates between
 * GetObjectName, which reads up to '=', and one TLOObjectDetector, which is fed characters until
 * an object is complete. The detector is cleared after each object, and reading ends at the list's
 * closing brace or at the end of the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Controls;
using TLOEditor.Communication;

namespace TLOEditor.Components.TLOData
{
  class TLODynObjectParser
  {
    private char[] _cBuff = new char[1];

    public List<NameValuePair> GetDynamicObjectsData(string objArray)
    {
      List<NameValuePair> objContainer = new List<NameValuePair>();
      StreamReader rd = GetStreamReader(objArray);
      TLOObjectDetector detector = new TLOObjectDetector();
      while (!rd.EndOfStream)
      {
        // Suche nach öffnender Klammer der Objektliste
        if (ReadChar(rd) == '{')
        {
          // An empty list holds only whitespace before its closing brace.
          while (!rd.EndOfStream && TLOObjectDetector.IsIgnoreChar(PeekChar(rd).Value))
            ReadChar(rd);
          if (PeekChar(rd) == '}')
            return objContainer;
          while (!rd.EndOfStream)
          {
            NameValuePair objs = new NameValuePair();
            // Suche nach Namen des Objektes
            objs.Name = GetObjectName(rd);
            // Lese die Objektdaten bis zum Ende des Objektes
            while (!rd.EndOfStream)
            {
              // ShiftIn buffers every character and returns true once the braces balance outside
              // quotes. Value is therefore the text from just after '=' through the matching
              // closing brace, for example " {Page=1;}" with its leading space. A non-whitespace
              // character before the opening brace makes the detector throw.
              if (detector.ShiftIn(ReadChar(rd)))
              {
                objs.Value = detector.GetObjectData();
                // Resets the brace count, the quote flag and the buffer so that the next object's
                // text starts empty.
                detector.Clear();
                objContainer.Add(objs);
                break;
              }
            }
            // Skips whitespace after an object. A '}' ends the list and is left unread; any other
            // character starts the next object's name.
            while (!rd.EndOfStream)
            {
              Nullable<char> nextChar = PeekChar(rd);
              if (!nextChar.HasValue)
                break;
              else if (TLOObjectDetector.IsIgnoreChar(nextChar.Value))
                ReadChar(rd);
              else if (nextChar.Value == '}')
                return objContainer;
              else
                break;
            }
          }
        }
      }
      return objContainer;
    }

    private StreamReader GetStreamReader(string data)
    {
      MemoryStream stream = new MemoryStream();
      StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
      writer.Write(data);
      writer.Flush();
      stream.Seek(0, SeekOrigin.Begin);
      return new StreamReader(stream, Encoding.UTF8);
    }

    private char ReadChar(StreamReader rd)
    {
      rd.Read(_cBuff, 0, 1);
      return _cBuff[0];
    }

    private Nullable<char> PeekChar(StreamReader rd)
    {
      int res = rd.Peek();
      if (res == -1)
        return null;
      return Convert.ToChar(res);
    }

    /// <summary>
    /// Leading whitespace is skipped, and whitespace inside the name is kept but trimmed at '=', so
    /// "  Text1 = {" gives "Text1". An empty name, a brace or quote in the name, or input with no
    /// '=' raises ArgumentException.
    /// </summary>
    private string GetObjectName(StreamReader reader)
    {
      bool objStart = false;
      StringBuilder objNameData = new StringBuilder();
      // Lese Objektnamen
      while (!reader.EndOfStream)
      {
        char c = ReadChar(reader);
        if (!TLOObjectDetector.IsIgnoreChar(c) && objStart == false)
          objStart = true;
        if (objStart == true)
        {
          if (c == '=') // Erkenne Ende des Namens und gebe Namen zurück
          {
            string retVal = objNameData.ToString().Trim();
            if (retVal.Length == 0)
              throw new ArgumentException("Invalid TLO object string. Empty object name");
            return retVal;
          }
          if (IsInvalidNameChar(c) == false)
            objNameData.Append(c);
          else
            throw new ArgumentException("Invalid TLO object string. Invalid char for object name: " + c);
        }
      }
      throw new ArgumentException("Invalid TLO object string. Missing object name");
    }

    /// <summary>
    /// Whitespace counts as valid here because GetObjectName trims it afterwards; only braces and
    /// double quotes are rejected.
    /// </summary>
    private bool IsInvalidNameChar(char c)
    {
      if (TLOObjectDetector.IsIgnoreChar(c))
        return false;
      if (c == '{' || c == '}' || c == '\"')
        return true;
      return false;
    }
  }
}
