/*
 * Builds the layout element list and then refreshes it. CreateLayoutElementsFromDescription turns
 * a '|'-separated description into TLOGeometry elements. CreateLayoutElementsFromValue locates the
 * braced list after "Objects=" in a root value and splits it with TLODynObjectParser. Each root
 * element whose name matches an object is then replaced by one deserialized from that object's
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using TLOEditor.Communication;

namespace TLOEditor.Components.TLOData
{
  /// <summary>
  /// Klasse zum konvertieren von Strings in eine gültige TLOGeometry Objektlisten.
  /// </summary>
  class TLOLayoutCreator
  {
    static TLOLayoutCreator()
    {
    }

    public TLOLayoutCreator()
    {
    }

    public List<TLOGeometry> CreateLayoutElementsFromDescription(string layoutDescription)
    {
      List<TLOGeometry> elems = new List<TLOGeometry>();
      // Malformed or unsupported entries are dropped, so "T1:s:120:0|X:q:1:0" yields one element;
      // an exception is thrown only when no entry parses.
      string[] elemDescriptions = layoutDescription.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string elemDescription in elemDescriptions)
      {
        try
        {
          elems.Add(CreateLayoutElementFromDescription(elemDescription));
        }
        catch (ArgumentException)
        { }
      }
      if (elems.Count == 0)
        throw new ArgumentException("Missing supported layout element type!\r\n" + layoutDescription);
      return elems;
    }

    private TLOGeometry CreateLayoutElementFromDescription(string description)
    {
      // Expects name:type:width:page. For example, "T1:s:120:0" gives a TLOText named T1 with
      // Width 120 and Page 0, and X0 stays 0.
      string[] es = description.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
      if (es.Length != 4)
        throw new ArgumentException("Wrong layout description format: " + description);
      TLOGeometry geom = null;
      if (es[1] == "s")
        geom = (TLOGeometry)Activator.CreateInstance(typeof(TLOText));
      else
        throw new ArgumentException("Unsupported layout element type: " + es[1]);
      (geom as ITLONameable).Name = es[0];
      int width;
      if (!int.TryParse(es[2], out width))
        throw new ArgumentException("Invalid layout element width: " + es[2]);
      geom.Width = width;
      int page;
      if (!int.TryParse(es[3], out page))
        throw new ArgumentException("Invalid layout element page: " + es[3]);
      geom.Page = page;
      return geom;
    }

    public void CreateLayoutElementsFromValue(TLORoot root, string rootValue)
    {
      int objectsIdx = rootValue.IndexOf("Objects");
      if (objectsIdx < 0)
        return; 
      string leadData = null;
      // Only whitespace may stand between "Objects" and '='; any other character leaves leadData
      // null, and the call then throws.
      for (int i = objectsIdx + "Objects".Length; i < rootValue.Length; i++)
      {
        if (TLOObjectDetector.IsIgnoreChar(rootValue[i]))
          continue;
        if (rootValue[i] != '=')
          break;
        leadData = rootValue.Substring(i + 1);
        break;
      }
      if (leadData == null)
        throw new ArgumentException("Missing layout objects in root value.");
      TLOObjectDetector detector = new TLOObjectDetector();
      // Cuts leadData down to the first complete braced object. Once that object is found, the
      // text is at most i+1 characters long, so the loop ends.
      for (int i = 0; i < leadData.Length; i++)
      {
        bool objectFound = detector.ShiftIn(leadData[i]);
        if (objectFound)
          leadData = detector.GetObjectData().Trim();
      }
      TLODynObjectParser parser = new TLODynObjectParser();
      List<NameValuePair> objData = parser.GetDynamicObjectsData(leadData);
      foreach (NameValuePair data in objData)
        CreateLayoutElementFromValue(root, data);
    }

    public void CreateLayoutElementFromValue(TLORoot root, NameValuePair nameValue)
    {
      TLOGeometry geom = root.Objects.Find(item => (item as ITLONameable).Name == nameValue.Name);
      if (geom == null)
        return;
      TLODataSerializer serializer = new TLODataSerializer();
      MemoryStream stream = new MemoryStream();
      StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
      writer.Write(nameValue.Name + "=" + nameValue.Value);
      writer.Flush();
      stream.Seek(0, SeekOrigin.Begin);
      // Passing the existing element's full type name makes the serializer create that same class
      // instead of looking the type up by TLO name.
      string fullClassName = geom.GetType().FullName;
      TLOGeometry newGeom = (TLOGeometry)serializer.Deserialize(stream, fullClassName);
      (newGeom as ITLONameable).Name = nameValue.Name;
      // Width, page and X0 are copied from the old element, so the values built from the
      // description survive the replacement.
      newGeom.Page = geom.Page;
      newGeom.Width = geom.Width;
      newGeom.X0 = geom.X0;
      root.Objects.Insert(root.Objects.IndexOf(geom), newGeom);
      root.Objects.Remove(geom);
    }
  }

}
