using System;

namespace TLOEditor.Components.TLOData
{
  /// <summary>
  /// TLOProperties sind Namespace und String Properties gemeint.
  /// Die String Property wird in Anführungszeichen gefasst.
  /// Namespaces -> TLODataSerializer zeigt was Namespaces sind.
  /// Hex-Properties sind wie TLOProperties aufgebaut, geben jedoch Zahleneigenschaften in einem hexedezimalen Format aus.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
  class TLOPropertyAttribute : Attribute
  {
    /// <summary>
    /// Für Namespace Properties
    /// </summary>
    public virtual string TLOName { get; protected set; }

    /// <summary>
    /// Für Namespace Instanziieren
    /// </summary>
    public virtual bool NameableClass { get; protected set; }

    /// <summary>
    /// Property mit Anführungszeichen
    /// </summary>
    public virtual bool TLOStringProp { get; protected set; }

    /// <summary>
    /// Property im Format 0x..
    /// </summary>
    public virtual bool HexProp { get; protected set; }

    /// <summary>
    /// Default-Konstruktor
    /// </summary>
    public TLOPropertyAttribute()
    {
      // String default "" matters: the serializer tests TLOName != "" and null would also pass
      // that test.
      TLOName = "";
      NameableClass = false;
      TLOStringProp = false;
      HexProp = false;
    }

    /// <summary>
    /// Initialisiert Namespace-Property
    /// </summary>
    /// <param name="tloName"></param>
    public TLOPropertyAttribute(string tloName = "")
    {
      // The other flags keep their default false, so [TLOProperty] means plain property named
      // after the member.
      TLOName = tloName;
    }

    /// <summary>
    /// Initialisiert Namespace-Klasse für Objekte
    /// </summary>
    /// <param name="tloName"></param>
    /// <param name="nameableClass"></param>
    public TLOPropertyAttribute(string tloName, bool nameableClass)
    {
      // Overload chosen for two arguments where the second is a bool, so nameable classes and
      // string properties cannot both be set through it.
      TLOName = tloName;
      NameableClass = nameableClass;
    }

    /// <summary>
    /// Initialisiert Namespace-Klasse für Objekte mit Besonderheiten
    /// </summary>
    /// <param name="tloName"></param>
    /// <param name="tloStringProp"></param>
    /// <param name="hexProp"></param>
    public TLOPropertyAttribute(string tloName, bool tloStringProp = false, bool hexProp = false)
    {
      // Reached only with a third argument or named arguments, since (string, bool) resolves to
      // the nameable overload.
      TLOName = tloName;
      TLOStringProp = tloStringProp;
      HexProp = hexProp;
    }
  }
}
