using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TLOEditor.Components.TLOData
{
  /// <summary>
  /// Die Klasse ermittelt TLOObjekte in einer Zeichenfolge. Die Zeichen werden einzeln per ShiftIn zugeführt,
  /// GetObjectData liefert die bis dahin gesammelten Objektdaten.
  /// </summary>
  class TLOObjectDetector
  {
    private bool _objStart; // identifiziert über öffnende Klammer, dass das Objekt begonnen hat
    private int _braceCounter; // Anzahl offener Klammern außerhalb von Werten
    private bool _inValue; // Innerhalb eines Wertes in Anführungszeichen
    private bool _escCharDetected; // Escape Zeichen erkannt, das folgende Zeichen wird nicht ausgewertet
    private int _charCount; // Anzahl der Zeichen nach einem Escape Zeichen
    private StringBuilder _objData = new StringBuilder(); // Gesammelte Objektdaten

    /// <summary>
    /// Ermittelt anhand des Stream bzw. aus den ihm zugeführten chars, ob es sich hierbei um ein gültiges TLOObjekt handelt, wenn:
    /// an der Stelle ein Objektanfang ist
    /// eine nötige öffnende/schließende Klammer identifiziert wird
    /// ein gültiges Werte deklaratives Anführungszeichenpaar identifiziert wird
    /// </summary>
    /// <param name="c">zugeführter char</param>
    /// <returns>true, wenn aus diesem und allen vorherigen Chars ein vollständiges TLOObjekt identifiziert wurde</returns>
    public bool ShiftIn(char c)
    {
      // Only the character right after a backslash is escaped; _charCount resets the flag once
      // that one character has passed.
      if (_escCharDetected == false)
        _escCharDetected = c == '\\';
      else
        _charCount++;
      _objData.Append(c);
      switch (c)
      {
        case '{':
          if (_inValue == false)
          {
            _braceCounter++;
            _objStart = true;
          }
          break;
        case '}':
          if (_inValue == false)
          {
            _braceCounter--;
          }
          break;
        case '"':
          // An escaped quote does not toggle _inValue, so \" inside a quoted value does not end
          // it.
          if (_escCharDetected == false)
            _inValue = !_inValue;
          break;
      }
      if(_escCharDetected && _charCount >= 1)
      {
        _escCharDetected = false;
        _charCount = 0;
      }
      // Only whitespace may come before the first opening brace.
      if (_objStart == false && IsIgnoreChar(c) == false)
        throw new ArgumentException("Invalid TLO object string.");

      return IsComplete();
    }

    public static bool IsIgnoreChar(char c)
    {
      return c == ' ' || c == '\r' || c == '\n' || c == '\t';
    }

    private bool IsComplete()
    {
      // Complete when at least one brace opened, all braces are balanced and no quoted value is
      // open.
      return _objStart == true && _braceCounter == 0 && _inValue == false;
    }

    public void Clear()
    {
      // Escape state is not reset here; it clears itself after the next character.
      _braceCounter = 0;
      _objStart = false;
      _inValue = false;
      _objData.Clear();
    }

    public string GetObjectData()
    {
      return _objData.ToString();
    }
  }
}
