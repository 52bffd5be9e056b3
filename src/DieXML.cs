/*
 * Converts dice, saved rolls and user value sets to and from XML files. The three writers stream
 * one die, one roll, or every group in UserVars.instance, into an indented document through an
 * XmlWriter. They write floats with DiceIO.numberFormat so that FloatParse can read them back. The
 * three readers walk the file with an XmlReader and remember the lowercased name of the last
 * opened element. They fill a working object from that element's attributes or from the text that
 * follows it, and add the object to the returned list when its closing tag is reached. XMLtoDie
 * also remaps shapes and settings by the dieformat version, and picks a fallback shape when the
 * named one is unknown.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only static methods and keeps no state between calls; each load builds its working objects
/// afresh.
/// </summary>
public class DieXML
{
    /// <summary>
    /// Saves a die to file in XML format
    /// </summary>
    public static void DieToXML(Die dieSO, string savePath)
    {
        // Writes one die under a single "die" root element. dieSO.diePrefab must carry a DieShape
        // component, and dieSO.faces must hold at least faceCount entries. marblePattern, and
        // frameMat when it is not Match, must be valid indices into DiceShaders.instance's lists.
        // Otherwise the call throws partway through writing.
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        using XmlWriter writer = XmlWriter.Create(savePath, settings);

        // On load, the label attribute becomes both the die's label and its name, as "Loaded Die:
        // " followed by the label.
        writer.WriteStartElement("die");
        writer.WriteAttributeString("label", dieSO.label);

        // The shape is stored by name. XMLtoDie resolves it through ShapeList.GetPrefab and falls
        // back to a shape chosen by facecount when the name is not recognised.
        writer.WriteElementString("shape", dieSO.diePrefab.GetComponent<DieShape>().shape);
        writer.WriteElementString("facecount", dieSO.faceCount.ToString());

        // On load, the source and version attributes decide which shape remaps and coin fix
        // XMLtoDie applies. A die without this element is read as version 1 of this writer's own
        // source, so every version-based change applies to it.
        writer.WriteStartElement("dieformat");
        writer.WriteAttributeString("source", "Pelrano's Dice");
        writer.WriteAttributeString("version", GlobalStuff.versionNumber.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();

        // KeyCode.None is never written, so a die without a hotkey has no hotkey element and keeps
        // whatever NewDie's Init gave it on load.
        if (dieSO.rollHotkey != KeyCode.None)
        {
            writer.WriteElementString("hotkey", dieSO.rollHotkey.ToString());
        }

        // The shader enum is written by member name and read back with Enum.Parse. A name that no
        // longer matches a DieShaderType member makes the whole file fail to load with an
        // exception.
        writer.WriteElementString("shader", dieSO.surface_shader.ToString());
        // surface_metallic is written through ToString with the number format; the loader treats
        // only the text "true", compared in lower case, as metallic.
        writer.WriteElementString("surface_metal", dieSO.surface_metallic.ToString(DiceIO.numberFormat));
        writer.WriteElementString("surface_gloss", dieSO.surface_smoothness.ToString(DiceIO.numberFormat));
        // The normal texture is stored as a name; the loader also accepts a plain integer index in
        // this element.
        writer.WriteElementString("surface_normaltexture", DiceShaders.instance.GetNormalTexName(dieSO.surface_normalTexture));

        // The frame material is written only for shapes whose DieShape has a secondary mesh
        // filter; otherwise the element is omitted and the loader keeps NewDie's frameMat.
        if (dieSO.diePrefab.GetComponent<DieShape>().secondaryDieMeshFilter != null)
        {
            if (dieSO.frameMat == DieFrameMaterial.Match)
            {
                writer.WriteElementString("frame_material", "Match");
            }
            else
            {
                // Any frameMat other than Match is used as an index into
                // DiceShaders.instance.secondaryMaterials, and that material's name is written.
                // The loader parses the text with Enum.Parse into DieFrameMaterial, so the two
                // round-trip only when the material names match the enum member names.
                writer.WriteElementString("frame_material", DiceShaders.instance.secondaryMaterials[(int)dieSO.frameMat].name);
            }
        }

        // Written as "True" or "False"; the loader lowercases the text and sets the flag only on
        // "true".
        writer.WriteElementString("sharpedges", dieSO.useSharpEdgeModel.ToString());

        writer.WriteElementString("diescale", dieSO.dieScale.ToString(DiceIO.numberFormat));
        writer.WriteElementString("facesscale", dieSO.facesScale.ToString(DiceIO.numberFormat));
        writer.WriteElementString("facesspin", dieSO.facesSpin.ToString(DiceIO.numberFormat));
        // Stretch here, and each face's scale, spin and effects below, are written only when they
        // differ from the default (1, 1, 0, ""). The loader keeps its defaults when these elements are absent.
        if (dieSO.stretch != 1f)
        {
            writer.WriteElementString("diestretch", dieSO.stretch.ToString(DiceIO.numberFormat));
        }

        // The font is stored by name. The external font name is written only when it is not empty,
        // and is read back unchanged.
        writer.WriteElementString("facefont", DieFonts.GetFontName(dieSO.faceFont));
        if (dieSO.externalFont != "")
        {
            writer.WriteElementString("externalfacefont", dieSO.externalFont);
        }

        // Element names here use mixed case, but the loader lowercases every element name before
        // comparing, so "hasCharacterBias" is matched as "hascharacterbias".
        writer.WriteElementString("hasCharacterBias", dieSO.hasCharacterBias.ToString());

        // Each colour is four attributes, r, g, b and a. On load, a missing attribute keeps that
        // channel of opaque red (1, 0, 0, 1), and an unparsable one becomes 0 through FloatParse.
        writer.WriteStartElement("diecolour");
        writer.WriteAttributeString("r", dieSO.dieColor.r.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("g", dieSO.dieColor.g.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("b", dieSO.dieColor.b.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("a", dieSO.dieColor.a.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();
        // diecolourb is written after diecolour on purpose. The loader copies diecolour into both
        // colours until a diecolourb, or a numeric material element, has been seen. A file without
        // diecolourb therefore loads with both colours equal.
        writer.WriteStartElement("diecolourb");
        writer.WriteAttributeString("r", dieSO.dieColorB.r.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("g", dieSO.dieColorB.g.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("b", dieSO.dieColorB.b.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("a", dieSO.dieColorB.a.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();
        writer.WriteElementString("diemarblingcontrast", dieSO.marbleContrastValue.ToString(DiceIO.numberFormat));
        // The marbling pattern is written as the name of the texture at index marblePattern and is
        // looked up by that name with indexOfMarbleTex on load.
        writer.WriteElementString("diemarblingpattern", DiceShaders.instance.marblingPatterns[dieSO.marblePattern].name);
        writer.WriteStartElement("facecolour");
        writer.WriteAttributeString("r", dieSO.faceValueColor.r.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("g", dieSO.faceValueColor.g.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("b", dieSO.faceValueColor.b.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("a", dieSO.faceValueColor.a.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();
        writer.WriteStartElement("highlightcolour");
        writer.WriteAttributeString("r", dieSO.highlightedFaceValueColor.r.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("g", dieSO.highlightedFaceValueColor.g.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("b", dieSO.highlightedFaceValueColor.b.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("a", dieSO.highlightedFaceValueColor.a.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();

        // face data
        for (int i = 0; i < dieSO.faceCount; i++)
        {
            // Faces 0 to faceCount - 1 are written in order, each tagged with its index. On load,
            // the index plus one is passed to DieFaceData.NewFace, and faces are appended in the
            // order their end tags appear, not placed by index.
            writer.WriteStartElement("face");
            writer.WriteAttributeString("index", i.ToString());

            // The value type sits in an attribute so the loader knows it before the val child that
            // follows. Reroll faces write only the attribute.
            writer.WriteStartElement("value");
            writer.WriteAttributeString("type", dieSO.faces[i].valueType.ToString());
            if (dieSO.faces[i].valueType == FaceValueType.Number)
            {
                writer.WriteElementString("val", dieSO.faces[i].faceValue.ToString());
            }
            if (dieSO.faces[i].valueType == FaceValueType.String)
            {
                writer.WriteElementString("val", dieSO.faces[i].stringValue);
            }
            // RandomRange faces keep their bounds in minval and maxval instead of a val element.
            if (dieSO.faces[i].valueType == FaceValueType.RandomRange)
            {
                writer.WriteElementString("minval", dieSO.faces[i].minValue.ToString());
                writer.WriteElementString("maxval", dieSO.faces[i].maxValue.ToString());
            }
            writer.WriteEndElement();

            // The display type is also an attribute, read on load by exact, case-sensitive
            // comparison with the FaceDisplayType member names.
            writer.WriteStartElement("display");
            writer.WriteAttributeString("type", dieSO.faces[i].displayType.ToString());
            if (dieSO.faces[i].displayType == FaceDisplayType.String)
            {
                writer.WriteElementString("displaystring", dieSO.faces[i].stringDisplay);
            }
            if (dieSO.faces[i].displayType == FaceDisplayType.Image)
            {
                writer.WriteElementString("imagepath", dieSO.faces[i].textureName);
                // pipTexture is a bool, so pipimage is written as "True". pipcount carries
                // faceValue only for faces whose value type is not Number, because a Number face's
                // val already holds that value.
                if (dieSO.faces[i].pipTexture)
                {
                    writer.WriteElementString("pipimage", dieSO.faces[i].pipTexture.ToString());
                    writer.WriteElementString("pipscale", dieSO.faces[i].pipScale.ToString(DiceIO.numberFormat));
                    if (dieSO.faces[i].valueType != FaceValueType.Number)
                    {
                        writer.WriteElementString("pipcount", dieSO.faces[i].faceValue.ToString());
                    }
                }
            }

            if(dieSO.faces[i].faceScale != 1f)
            {
                writer.WriteElementString("facescale", dieSO.faces[i].faceScale.ToString(DiceIO.numberFormat));
            }

            if (dieSO.faces[i].faceSpin != 0f)
            {
                writer.WriteElementString("facespin", dieSO.faces[i].faceSpin.ToString(DiceIO.numberFormat));
            }

            if (dieSO.faces[i].soundEffectName != "")
            {
                writer.WriteElementString("soundEffect", dieSO.faces[i].soundEffectName);
            }

            if (dieSO.faces[i].vfxName != "")
            {
                writer.WriteElementString("visualEffect", dieSO.faces[i].vfxName);
            }

            // The face colour override is written only when overwriteColour is set; on load,
            // seeing the element is what sets overwriteColour back to true.
            if (dieSO.faces[i].overwriteColour)
            {
                writer.WriteStartElement("faceColorOverwrite");
                writer.WriteAttributeString("r", dieSO.faces[i].customColor.r.ToString(DiceIO.numberFormat));
                writer.WriteAttributeString("g", dieSO.faces[i].customColor.g.ToString(DiceIO.numberFormat));
                writer.WriteAttributeString("b", dieSO.faces[i].customColor.b.ToString(DiceIO.numberFormat));
                writer.WriteAttributeString("a", dieSO.faces[i].customColor.a.ToString(DiceIO.numberFormat));
                writer.WriteEndElement();
            }

            // This closes "display", so the scale, spin, effect and colour elements above sit
            // inside it. The loader matches elements by name only and ignores nesting.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        // Closes the root "die" element; XMLtoDie adds the finished die when it reaches this end
        // tag.
        writer.WriteEndElement();

        // Pushes buffered output to savePath; the using declaration disposes the writer again when
        // the method returns.
        writer.Flush();
        writer.Close();
    }

    /// <summary>
    /// Saves a saved roll to xml file format
    /// </summary>
    /// <param name="rollSO"></param>
    /// <param name="savePath"></param>
    public static void RollToXML(SavedRoll rollSO, string savePath)
    {
        // Writes one saved roll under a "roll" root element. Only the hotkey is optional, and
        // XMLtoRoll reads each element back by its lowercased name.
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        using XmlWriter writer = XmlWriter.Create(savePath, settings);

        writer.WriteStartElement("roll");
        // On load, the label becomes both the roll's label and its name, as "Loaded Roll: "
        // followed by the label.
        writer.WriteAttributeString("label", rollSO.label);

        writer.WriteElementString("iconname", rollSO.iconName);
        writer.WriteElementString("expression", rollSO.expression);
        // Written as "True" or "False"; XMLtoRoll changes the flag only when the text is "false",
        // and otherwise keeps the value NewRoll set.
        writer.WriteElementString("displayExpression", rollSO.displayExpression.ToString());

        // As for dice, KeyCode.None produces no hotkey element.
        if (rollSO.rollHotkey != KeyCode.None)
        {
            writer.WriteElementString("hotkey", rollSO.rollHotkey.ToString());
        }

        // Uses the same r, g, b, a attribute scheme as die colours, with the same opaque red
        // defaults for missing channels on load.
        writer.WriteStartElement("labelcolour");
        writer.WriteAttributeString("r", rollSO.labelColour.r.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("g", rollSO.labelColour.g.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("b", rollSO.labelColour.b.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("a", rollSO.labelColour.a.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();

        writer.WriteStartElement("iconcolour");
        writer.WriteAttributeString("r", rollSO.iconColour.r.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("g", rollSO.iconColour.g.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("b", rollSO.iconColour.b.ToString(DiceIO.numberFormat));
        writer.WriteAttributeString("a", rollSO.iconColour.a.ToString(DiceIO.numberFormat));
        writer.WriteEndElement();

        writer.WriteEndElement();

        writer.Flush();
        writer.Close();
    }

    /// <summary>
    /// Save user variables to xml file format
    /// </summary>
    /// <param name="savePath"></param>
    public static void UserValsToXML(string savePath)
    {
        // Writes every group in UserVars.instance.varGroups, in list order, under one
        // uservaluesets root. XmlWriter.Create replaces any existing file at savePath rather than
        // adding to it.
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        using XmlWriter writer = XmlWriter.Create(savePath, settings);

        writer.WriteStartElement("uservaluesets");

        for(int i = 0; i < UserVars.instance.varGroups.Count; i++)
        {
            writer.WriteStartElement("uservalueset");
            writer.WriteAttributeString("name", UserVars.instance.varGroups[i].varGroupName);

            // The group colour is written before the values so each set's settings appear first,
            // though the loader does not depend on that order.
            writer.WriteStartElement("setcolour");
            writer.WriteAttributeString("r", UserVars.instance.varGroups[i].groupColor.r.ToString(DiceIO.numberFormat));
            writer.WriteAttributeString("g", UserVars.instance.varGroups[i].groupColor.g.ToString(DiceIO.numberFormat));
            writer.WriteAttributeString("b", UserVars.instance.varGroups[i].groupColor.b.ToString(DiceIO.numberFormat));
            writer.WriteAttributeString("a", UserVars.instance.varGroups[i].groupColor.a.ToString(DiceIO.numberFormat));
            writer.WriteEndElement();

            // Written as "True" or "False"; the loader disables a set only on the text "false", in
            // any case.
            writer.WriteElementString("enabled", UserVars.instance.varGroups[i].enabled.ToString());

            for (int j = 0; j < UserVars.instance.varGroups[i].vars.Count; j++)
            {
                // Each value is one userval element with its name and text in attributes, so the
                // writer escapes any characters that XML needs escaped.
                writer.WriteStartElement("userval");
                writer.WriteAttributeString("valname", UserVars.instance.varGroups[i].vars[j].name);
                writer.WriteAttributeString("valvalue", UserVars.instance.varGroups[i].vars[j].val);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();

        writer.Flush();
        writer.Close();
    }

    /// <summary>
    /// Load user values from an xml file
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static List<UserVars.UserVarGroup> XMLtoUserVals(string path)
    {
        // Reads value sets in document order and returns one group per uservalueset end tag; a
        // file with no sets gives an empty list.
        List<UserVars.UserVarGroup> returnList = new List<UserVars.UserVarGroup>();
        // Holds the lowercased name of the most recently opened element. Text nodes are credited
        // to it, and it is not cleared at end tags.
        string currentPile = "";

        using XmlReader reader = XmlReader.Create(path);

        // A working group exists before the first set so the switch always has somewhere to write.
        // It is replaced at every uservalueset start tag.
        UserVars.UserVarGroup newGroup = new UserVars.UserVarGroup();
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    currentPile = reader.Name.ToLower();

                    // start of a user value set
                    if (currentPile == "uservalueset")
                    {
                        // These defaults stand when the file omits them: name "user value set",
                        // enabled, white colour and an empty value list. A fresh object per set
                        // keeps values from one set out of the next.
                        newGroup = new UserVars.UserVarGroup();
                        newGroup.varGroupName = "user value set";
                        newGroup.enabled = true;
                        newGroup.groupColor = Color.white;
                        newGroup.vars = new List<UserVars.UserVar>();
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "name")
                                {
                                    newGroup.varGroupName = reader.Value;
                                }
                            }
                        }
                    }

                    // set colour
                    if (currentPile == "setcolour")
                    {
                        // Channels missing from setcolour keep opaque red; for example, a lone
                        // g="1" gives (1, 1, 0, 1).
                        Color newCol = new Color(1f, 0f, 0f, 1f);
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "r")
                                {
                                    FloatParse(reader.Value, out newCol.r);
                                }
                                if (reader.Name == "g")
                                {
                                    FloatParse(reader.Value, out newCol.g);
                                }
                                if (reader.Name == "b")
                                {
                                    FloatParse(reader.Value, out newCol.b);
                                }
                                if (reader.Name == "a")
                                {
                                    FloatParse(reader.Value, out newCol.a);
                                }
                            }
                        }
                        newGroup.groupColor = newCol;
                    }

                    // userval
                    if (currentPile == "userval")
                    {
                        // A userval with no attributes is still added, keeping whatever UserVar's
                        // constructor leaves in name and val.
                        UserVars.UserVar newVal = new UserVars.UserVar();
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "valname")
                                {
                                    newVal.name = reader.Value;
                                }
                                if (reader.Name == "valvalue")
                                {
                                    newVal.val = reader.Value;
                                }
                            }
                        }
                        // Values attach to the most recently opened set, so userval elements must
                        // follow their set's start tag.
                        newGroup.vars.Add(newVal);
                    }

                    break;


                case XmlNodeType.Text:
                    // Only the text "false" disables a set, so a missing or misspelled enabled
                    // element leaves it enabled.
                    if (currentPile == "enabled")
                    {
                        if (reader.Value.ToLower() == "false")
                        {
                            newGroup.enabled = false;
                        }
                    }

                    break;

                // XmlReader reports no EndElement for a self-closing tag, so a self-closing
                // uservalueset is never added to the list.
                case XmlNodeType.EndElement:
                    // add the set to the list
                    if (reader.Name == "uservalueset")
                    {
                        returnList.Add(newGroup);
                    }

                    break;
            }
        }
        reader.Close();

        // An XmlException from malformed XML propagates out of this method, and no partial list is
        // returned.
        return returnList;
    }

    // ################################################################
    // load file functions
    // ################################################################
    /// <summary>
    /// Loads in an xml file and returns a list of dice
    /// </summary>
    /// <param name="path"></param>
    public static List<Die> XMLtoDie(string path, string localPath)
    {
        // Builds one Die per die element, so a file may hold several dice under a common root. All
        // per-die working state is reset at each die start tag. Malformed XML, or an unknown
        // shader or frame_material name, throws and loses every die in the file.
        List<Die> returnList = new List<Die>();
        Die newDie = NewDie();
        // Index from a numeric material element; -1 means none was read.
        int matIndex = -1;
        // Faces collected for the current die in the order their end tags appear; converted to the
        // faces array at the die end tag.
        List<DieFaceData> newFaces = new List<DieFaceData>();
        DieFaceData newFace = new DieFaceData();
        string currentPile = "";
        // The format source and version decide the fixes applied at the die end tag. Both are
        // reset at each die start tag to this writer's source and version 1, so a die without
        // dieformat is treated as the lowest version.
        string dieFormatSource = "";
        float dieFormatVersion = 1f;
        // Records whether the shape text resolved to a prefab, and keeps the raw shape name. Both
        // feed the version remap and the fallback shape at the end tag.
        bool isShapeFound = false;
        string dieModel = "";
        bool hasFaceColorOverwrite = false;
        // Once a diecolourb or numeric material has been read, this stops diecolour from also
        // setting dieColorB, and it gates the material conversion.
        bool hasBaseMaterial = false;

        using XmlReader reader = XmlReader.Create(path);

        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    currentPile = reader.Name.ToLower();

                    // start of piled die data
                    if (currentPile == "die")
                    {
                        // reset to blank list
                        newDie = NewDie();
                        // Each die is stamped with the caller's localPath.
                        newDie.localPath = localPath;
                        newFaces = new List<DieFaceData>();
                        newFace = new DieFaceData();
                        dieFormatSource = "Pelrano's Dice";
                        dieFormatVersion = 1f;
                        isShapeFound = false;
                        dieModel = "";
                        matIndex = -1;
                        hasBaseMaterial = false;
                        hasFaceColorOverwrite = false;
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "label")
                                {
                                    newDie.label = reader.Value;
                                    newDie.name = "Loaded Die: " + newDie.label;
                                }
                            }
                        }
                        // Ends handling of this start tag so no other element check runs for
                        // "die".
                        break;
                    }

                    // die data format
                    if (currentPile == "dieformat")
                    {
                        // An unparsable version becomes 0 through FloatParse. That is below both
                        // version thresholds, so every version-based fix at the end tag runs.
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "source")
                                {
                                    dieFormatSource = reader.Value;
                                }
                                if (reader.Name == "version")
                                {
                                    FloatParse(reader.Value, out dieFormatVersion);
                                }
                            }
                        }
                    }

                    // colour for die, die b, face or highlighted face
                    if (currentPile == "diecolour" || currentPile == "diecolourb" || currentPile == "facecolour" || currentPile == "highlightcolour" || currentPile == "facecoloroverwrite")
                    {
                        // Missing channels keep opaque red and unparsable ones become 0; for
                        // example, r="0.5" alone gives (0.5, 0, 0, 1).
                        Color newCol = new Color(1f, 0f, 0f, 1f);
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "r")
                                {
                                    FloatParse(reader.Value, out newCol.r);
                                }
                                if (reader.Name == "g")
                                {
                                    FloatParse(reader.Value, out newCol.g);
                                }
                                if (reader.Name == "b")
                                {
                                    FloatParse(reader.Value, out newCol.b);
                                }
                                if (reader.Name == "a")
                                {
                                    FloatParse(reader.Value, out newCol.a);
                                }
                            }
                        }
                        if (currentPile == "diecolour")
                        {
                            newDie.dieColor = newCol;
                            // Order matters here. diecolour followed by diecolourb leaves B from
                            // diecolourb. diecolour alone sets both to the same colour. diecolourb
                            // before diecolour means diecolour no longer touches B.
                            if (!hasBaseMaterial)
                            {
                                newDie.dieColorB = newCol;
                            }
                        }

                        if (currentPile == "diecolourb")
                        {
                            hasBaseMaterial = true;
                            newDie.dieColorB = newCol;
                        }

                        if (currentPile == "facecolour")
                        {
                            newDie.faceValueColor = newCol;
                        }
                        if (currentPile == "highlightcolour")
                        {
                            newDie.highlightedFaceValueColor = newCol;
                        }

                        if (currentPile == "facecoloroverwrite")
                        {
                            // The override applies to the face currently being built, so the
                            // element must come after that face's start tag.
                            newFace.overwriteColour = true;
                            newFace.customColor = newCol;
                        }
                    }

                    if (currentPile == "face")
                    {
                        // A face without an index attribute gets NewFace(1), and index="4" gives
                        // NewFace(5). An unparsable index also gives NewFace(1), because TryParse
                        // outputs 0 on failure.
                        newFace = DieFaceData.NewFace(1);
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "index")
                                {
                                    int newIndex = 0;
                                    int.TryParse(reader.Value, out newIndex);

                                    newFace = DieFaceData.NewFace(newIndex + 1);
                                }
                            }
                        }
                    }

                    // value type
                    if (currentPile == "value")
                    {
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "type")
                                {
                                    // The type is compared case-sensitively with the enum member
                                    // names; an unrecognised type keeps the value type NewFace
                                    // gave.
                                    if (reader.Value == FaceValueType.Number.ToString())
                                    {
                                        newFace.valueType = FaceValueType.Number;
                                    }
                                    if (reader.Value == FaceValueType.String.ToString())
                                    {
                                        newFace.valueType = FaceValueType.String;
                                        // A String face starts with an empty stringValue. An empty
                                        // val element produces no Text node, so without this the
                                        // face would keep NewFace's string.
                                        newFace.stringValue = "";
                                    }
                                    if (reader.Value == FaceValueType.RandomRange.ToString())
                                    {
                                        newFace.valueType = FaceValueType.RandomRange;
                                    }
                                    if (reader.Value == FaceValueType.Reroll.ToString())
                                    {
                                        newFace.valueType = FaceValueType.Reroll;
                                    }
                                }
                            }
                        }
                        // Ends handling of this start tag so no later element check runs for
                        // "value".
                        break;
                    }

                    // display type
                    if (currentPile == "display")
                    {
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "type")
                                {
                                    if (reader.Value == FaceDisplayType.CopyValue.ToString())
                                    {
                                        newFace.displayType = FaceDisplayType.CopyValue;
                                    }
                                    if (reader.Value == FaceDisplayType.String.ToString())
                                    {
                                        newFace.displayType = FaceDisplayType.String;
                                    }
                                    if (reader.Value == FaceDisplayType.Image.ToString())
                                    {
                                        newFace.displayType = FaceDisplayType.Image;
                                    }
                                }
                            }
                        }
                        // Ends handling of this start tag so no later element check runs for
                        // "display".
                        break;
                    }

                    break;

                case XmlNodeType.Text:
                    // Under default reader settings, whitespace between elements arrives as
                    // Whitespace nodes, not Text. Only real content reaches these checks, each
                    // keyed on the last opened element.
                    if (currentPile == "shape")
                    {
                        // GetPrefab reports through isShapeFound whether the name is known; the
                        // raw name is kept so the end tag can remap it by version.
                        newDie.diePrefab = ShapeList.GetPrefab(reader.Value, out isShapeFound);
                        dieModel = reader.Value;
                    }
                    
                    if (currentPile == "sharpedges")
                    {
                        // Only "true", in any case, sets the flag; other text leaves NewDie's
                        // value.
                        if (reader.Value.ToLower() == "true")
                        {
                            newDie.useSharpEdgeModel = true;
                        }
                    }

                    if (currentPile == "hascharacterbias")
                    {
                        if (reader.Value.ToLower() == "true")
                        {
                            newDie.hasCharacterBias = true;
                        }
                    }

                    if (currentPile == "facecount")
                    {
                        // Unparsable text sets faceCount to 0, because TryParse writes its out
                        // value on failure.
                        int.TryParse(reader.Value, out newDie.faceCount);
                    }

                    if (currentPile == "facefont")
                    {
                        // Integer text goes through a fixed table of nine font names, and integers
                        // outside 0 to 8 give font 0. Any other text is looked up by name with
                        // indexOfFont.
                        int fontIndex = 0;
                        if (int.TryParse(reader.Value, out fontIndex))
                        {
                            // old font indexing method
                            switch (fontIndex)
                            {
                                case 0:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("LiberationSans");
                                    break;
                                case 1:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("BalooBhai");
                                    break;
                                case 2:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("GermaniaOne");
                                    break;
                                case 3:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("Lobster");
                                    break;
                                case 4:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("Nunito");
                                    break;
                                case 5:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("Orbitron");
                                    break;
                                case 6:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("PirataOne");
                                    break;
                                case 7:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("Rationale");
                                    break;
                                case 8:
                                    newDie.faceFont = DieFonts.instance.indexOfFont("Rubik");
                                    break;
                                default:
                                    newDie.faceFont = 0;
                                    break;
                            }
                        }
                        else
                        {
                            newDie.faceFont = DieFonts.instance.indexOfFont(reader.Value);
                        }
                    }

                    if (currentPile == "externalfacefont")
                    {
                        newDie.externalFont = reader.Value;
                    }

                    // A numeric material element, which DieToXML never writes, records an index
                    // for the end tag. There it replaces the shader, gloss, metal and normal
                    // texture values read from other elements.
                    if (currentPile == "material")
                    {
                        if (int.TryParse(reader.Value, out matIndex))
                        {
                            hasBaseMaterial = true;
                        }
                    }

                    if (currentPile == "hotkey")
                    {
                        // An unknown key name leaves the die without a hotkey.
                        newDie.rollHotkey = KeyCode.None;
                        Enum.TryParse(reader.Value, out newDie.rollHotkey);
                    }

                    if (currentPile == "shader")
                    {
                        // Enum.Parse is case-sensitive here and throws on an unknown name, which
                        // ends the whole load with that exception.
                        newDie.surface_shader = (DieShaderType)Enum.Parse(typeof(DieShaderType), reader.Value);
                    }
                    if (currentPile == "surface_metal")
                    {
                        // Only "true", in any case, makes the surface metallic; any other text
                        // makes it non-metallic.
                        newDie.surface_metallic = (reader.Value.ToLower() == "true");
                    }
                    if (currentPile == "surface_gloss")
                    {
                        FloatParse(reader.Value, out newDie.surface_smoothness);
                    }
                    if (currentPile == "surface_normaltexture")
                    {
                        int normTexInt = 0;
                        // An integer is taken as a direct texture index; any other text is looked
                        // up by name.
                        if (int.TryParse(reader.Value, out normTexInt))
                        {
                            newDie.surface_normalTexture = normTexInt;
                        }
                        else
                        {
                            newDie.surface_normalTexture = DiceShaders.instance.indexOfNormalTex(reader.Value);
                        }
                    }
                    if (currentPile == "frame_material")
                    {
                        // Like shader, an unknown frame material name throws and ends the load.
                        newDie.frameMat = (DieFrameMaterial)Enum.Parse(typeof(DieFrameMaterial), reader.Value);
                    }

                    if (currentPile == "diescale")
                    {
                        FloatParse(reader.Value, out newDie.dieScale);
                    }

                    if (currentPile == "diemarblingcontrast")
                    {
                        FloatParse(reader.Value, out newDie.marbleContrastValue);
                    }
                    if (currentPile == "diemarblingpattern")
                    {
                        // The pattern is found by texture name; what an unknown name yields
                        // depends on indexOfMarbleTex.
                        newDie.marblePattern = DiceShaders.instance.indexOfMarbleTex(reader.Value);
                    }

                    if (currentPile == "facesscale")
                    {
                        FloatParse(reader.Value, out newDie.facesScale);
                    }

                    if (currentPile == "facesspin")
                    {
                        FloatParse(reader.Value, out newDie.facesSpin);
                    }
                    if (currentPile == "diestretch")
                    {
                        FloatParse(reader.Value, out newDie.stretch);
                    }

                    // value stuff
                    if (currentPile == "val")
                    {
                        // How val is read depends on the value type set by the value start tag
                        // just before it. A val inside a Reroll face is ignored, and a RandomRange
                        // face puts its val into faceValue.
                        if (newFace.valueType == FaceValueType.Number)
                        {
                            int.TryParse(reader.Value, out newFace.faceValue);
                        }
                        if (newFace.valueType == FaceValueType.String)
                        {
                            newFace.stringValue = reader.Value;
                        }
                        if (newFace.valueType == FaceValueType.RandomRange)
                        {
                            int.TryParse(reader.Value, out newFace.faceValue);
                        }
                    }

                    // Bounds for RandomRange faces; unparsable text sets them to 0 through
                    // TryParse.
                    if (currentPile == "minval")
                    {
                        int.TryParse(reader.Value, out newFace.minValue);
                    }
                    if (currentPile == "maxval")
                    {
                        int.TryParse(reader.Value, out newFace.maxValue);
                    }

                    if (currentPile == "facescale")
                    {
                        FloatParse(reader.Value, out newFace.faceScale);
                    }

                    if (currentPile == "facespin")
                    {
                        FloatParse(reader.Value, out newFace.faceSpin);
                    }

                    // display stuff
                    if (currentPile == "displaystring")
                    {
                        newFace.stringDisplay = reader.Value;
                    }

                    if (currentPile == "imagepath")
                    {
                        newFace.textureName = reader.Value;
                        // An image name of exactly six characters that starts with "Dots" and ends
                        // in a two-character integer becomes a Circle pip image with that count.
                        // For example, "Dots05" gives textureName "Circle", pipTexture true and
                        // faceValue 5, while "Dotsxx" is kept as written.
                        if (newFace.textureName.Length == 6 && newFace.textureName.Substring(0, 4) == "Dots")
                        {
                            int newValue = -1;
                            if (int.TryParse(newFace.textureName.Substring(4), out newValue))
                            {
                                newFace.textureName = "Circle";
                                newFace.pipTexture = true;
                                newFace.faceValue = newValue;
                            }
                        }
                    }
                    if (currentPile == "pipimage")
                    {
                        // Only "true", in any case, turns pips on; DieToXML writes "True".
                        newFace.pipTexture = (reader.Value.ToLower() == "true");
                    }
                    if (currentPile == "pipscale")
                    {
                        FloatParse(reader.Value, out newFace.pipScale);
                    }
                    if (currentPile == "pipcount")
                    {
                        // Elements apply in document order, so pipcount overrides any faceValue
                        // set earlier in the face by val or by a Dots image name.
                        int.TryParse(reader.Value, out newFace.faceValue);
                    }

                    if (currentPile == "soundeffect")
                    {
                        newFace.soundEffectName = reader.Value;
                    }

                    if (currentPile == "visualeffect")
                    {
                        newFace.vfxName = reader.Value;
                    }

                    break;

                case XmlNodeType.EndElement:
                    // add the die to the list and reset
                    if (reader.Name == "die")
                    {
                        // handle upgrading very old dice
                        if (dieFormatSource == "Pelrano's Dice")
                        {
                            // For dice from this writer's source below version 1.32, "Sharp Cube"
                            // loads the "Cube" prefab and "Cube" loads "Smoothed Cube".
                            // isShapeFound is refreshed from the new lookup.
                            if (dieFormatVersion < 1.32f)
                            {
                                if (dieModel == "Sharp Cube")
                                {
                                    newDie.diePrefab = ShapeList.GetPrefab("Cube", out isShapeFound);
                                }
                                else if (dieModel == "Cube")
                                {
                                    newDie.diePrefab = ShapeList.GetPrefab("Smoothed Cube", out isShapeFound);
                                }
                            }
                        }

                        // With no shape name, or an unknown one, the first entry in
                        // ShapeList.shapes with at least faceCount model faces is chosen, or entry
                        // 0 if none qualifies. For example, with shapes of 4, 6 and 8 faces in
                        // that order and faceCount 7, the 8-face shape is used.
                        if (dieModel == "" || !isShapeFound)
                        {
                            int smallestModel = 0;
                            bool isFound = false;

                            for (int i = 0; i < ShapeList.shapes.Length; i++)
                            {
                                if (!isFound && ShapeList.shapes[i].modelFaceCount >= newDie.faceCount)
                                {
                                    isFound = true;
                                    smallestModel = i;
                                }
                            }

                            newDie.diePrefab = ShapeList.shapes[smallestModel].gameObject;
                            // Faces are padded only in this fallback: Reroll faces are appended
                            // until the model's face count is reached, so seven faces read for an
                            // 8-face model gain one. A die whose shape was found keeps exactly the
                            // faces read.
                            while (newFaces.Count < ShapeList.shapes[smallestModel].modelFaceCount)
                            {
                                newFaces.Add(DieFaceData.NewFace(2));
                                newFaces[newFaces.Count - 1].valueType = FaceValueType.Reroll;
                            }
                        }

                        newDie.faces = newFaces.ToArray();

                        // maxValue is the largest faceValue among Number faces and the largest
                        // minValue or maxValue among RandomRange faces, across the first faceCount
                        // faces. For example, Number faces 1 to 6 plus a RandomRange 2 to 9 give
                        // 9. A die with only String or Reroll faces keeps int.MinValue.
                        int newMax = int.MinValue;
                        for (int i = 0; i < newDie.faceCount; i++)
                        {
                            if (newDie.faces[i].valueType == FaceValueType.RandomRange)
                            {
                                if (newDie.faces[i].minValue > newMax)
                                {
                                    newMax = newDie.faces[i].minValue;
                                }
                                if (newDie.faces[i].maxValue > newMax)
                                {
                                    newMax = newDie.faces[i].maxValue;
                                }
                            }
                            else if (newDie.faces[i].valueType == FaceValueType.Number)
                            {
                                if (newDie.faces[i].faceValue > newMax)
                                {
                                    newMax = newDie.faces[i].faceValue;
                                }
                            }
                        }
                        newDie.maxValue = newMax;

                        // This runs after every element has been read, so a numeric material
                        // overrides the surface elements whatever their order in the file.
                        if (hasBaseMaterial && matIndex != -1)
                        {
                            ConvertMatIndexToSurfaceData(newDie, matIndex);
                            matIndex = -1;
                        }

                        // For dice from this writer's source below version 1.3 labelled exactly
                        // "coin", the first two faces' scale is reset to 1; such a die must have
                        // at least two faces.
                        if (dieFormatSource == "Pelrano's Dice" && dieFormatVersion < 1.3f)
                        {
                            // reverting edit made for coin flipping in previous version
                            if (newDie.label == "coin")
                            {
                                newDie.faces[0].faceScale = 1f;
                                newDie.faces[1].faceScale = 1f;
                            }
                        }

                        returnList.Add(newDie);
                    }
                    // Faces are added when their end tag is reached, so a self-closing face
                    // element is never added.
                    if (reader.Name == "face")
                    {
                        newFaces.Add(newFace);
                    }
                    break;
            }
        }
        reader.Close();

        return returnList;
    }

    /// <summary>
    /// Returns true if float parse succeeds, out 'v' is your float if successful or 0f if not
    /// </summary>
    /// <param name="s"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public static bool FloatParse(string s, out float v)
    {
        // Parses with DiceIO.numberFormat so values read the same whatever the system culture. Any
        // exception, including one for null or malformed text, returns false with v set to 0. Most
        // callers ignore the result, so a bad number becomes 0 rather than keeping the field's
        // earlier value.
        try
        {
            v = float.Parse(s, DiceIO.numberFormat);
            return true;
        }
        catch { }

        v = 0f;
        return false;
    }

    /// <summary>
    /// Returns a list of saved rolls from an xml file
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static List<SavedRoll> XMLtoRoll(string path, string localPath)
    {
        // Builds one SavedRoll per roll element, so a file may hold several rolls under a common
        // root; malformed XML throws and loses all of them.
        List<SavedRoll> returnList = new List<SavedRoll>();
        SavedRoll newRoll = NewRoll();
        string currentPile = "";

        using XmlReader reader = XmlReader.Create(path);

        while (reader.Read())
        {
            switch(reader.NodeType)
            {
                case XmlNodeType.Element:
                    // Element names are lowercased, so "displayExpression" from RollToXML is
                    // matched as "displayexpression".
                    currentPile = reader.Name.ToLower();

                    // start of saved roll data
                    if (currentPile == "roll")
                    {
                        // reset to blank roll
                        newRoll = NewRoll();
                        // Each roll is stamped with the caller's localPath.
                        newRoll.localPath = localPath;
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "label")
                                {
                                    newRoll.label = reader.Value;
                                    newRoll.name = "Loaded Roll: " + newRoll.label;
                                }
                            }
                        }
                        // Ends handling of this start tag so the colour check does not run for
                        // "roll".
                        break;
                    }

                    // label colour or icon colour
                    if (currentPile == "labelcolour" || currentPile == "iconcolour")
                    {
                        // Same colour scheme as dice: missing channels keep opaque red, and
                        // unparsable ones become 0.
                        Color newCol = new Color(1f, 0f, 0f, 1f);
                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "r")
                                {
                                    FloatParse(reader.Value, out newCol.r);
                                }
                                if (reader.Name == "g")
                                {
                                    FloatParse(reader.Value, out newCol.g);
                                }
                                if (reader.Name == "b")
                                {
                                    FloatParse(reader.Value, out newCol.b);
                                }
                                if (reader.Name == "a")
                                {
                                    FloatParse(reader.Value, out newCol.a);
                                }
                            }
                        }

                        if (currentPile == "labelcolour")
                        {
                            newRoll.labelColour = newCol;
                        }
                        if (currentPile == "iconcolour")
                        {
                            newRoll.iconColour = newCol;
                        }
                    }

                    break;


                case XmlNodeType.Text:
                    // Like the die reader, these checks rely on the last opened element's name,
                    // since the reader passes whitespace as Whitespace nodes rather than Text.
                    if (currentPile == "iconname")
                    {
                        newRoll.iconName = reader.Value;
                    }

                    if (currentPile == "hotkey")
                    {
                        newRoll.rollHotkey = KeyCode.None;
                        Enum.TryParse(reader.Value, out newRoll.rollHotkey);
                    }
                    if (currentPile == "displayexpression")
                    {
                        // Only "false", in any case, hides the expression; other text keeps
                        // NewRoll's value.
                        if (reader.Value.ToLower() == "false")
                        {
                            newRoll.displayExpression = false;
                        }
                    }
                    if (currentPile == "expression")
                    {
                        newRoll.expression = reader.Value;
                    }

                    break;

                case XmlNodeType.EndElement:
                    // add the roll to the list
                    if (reader.Name == "roll")
                    {
                        // A self-closing roll element produces no end tag, so it is never added.
                        returnList.Add(newRoll);
                    }

                    break;
            }
        }
        reader.Close();

        return returnList;
    }




    public static Die NewDie()
    {
        // Each call creates a separate ScriptableObject, so dice loaded from one file share no
        // fields; the caller owns the returned instance.
        Die d = ScriptableObject.CreateInstance<Die>();
        d.Init(null, 6, false);
        return d;
    }

    public static SavedRoll NewRoll()
    {
        // Each call creates a separate ScriptableObject initialised by Init, which XMLtoRoll then
        // fills from the file.
        SavedRoll r = ScriptableObject.CreateInstance<SavedRoll>();
        r.Init();
        return r;
    }

    // ##########################################################
    // for backwards compatablity
    // ##########################################################
    /// <summary>
    /// Used to convert an old material index to surface properties
    /// </summary>
    /// <param name="dieSO"></param>
    /// <param name="dieMatIndex"></param>
    private static void ConvertMatIndexToSurfaceData(Die dieSO, int dieMatIndex)
    {
        // matte
        if (dieMatIndex == 0)
        {
            // Each index from 0 to 8 sets all four surface fields to fixed values; any other index
            // leaves them as read from the file.
            dieSO.surface_shader = DieShaderType.Standard;
            dieSO.surface_smoothness = 0.75f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 0;
        }

        // metal
        if (dieMatIndex == 1)
        {
            dieSO.surface_shader = DieShaderType.Standard;
            dieSO.surface_smoothness = 0.36f;
            dieSO.surface_metallic = true;
            dieSO.surface_normalTexture = 0;
        }

        // pearl
        if (dieMatIndex == 2)
        {
            dieSO.surface_shader = DieShaderType.Standard;
            dieSO.surface_smoothness = 0.708f;
            dieSO.surface_metallic = true;
            dieSO.surface_normalTexture = 0;
        }

        // gems
        if (dieMatIndex == 3)
        {
            dieSO.surface_shader = DieShaderType.Standard;
            dieSO.surface_smoothness = 0.517f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 0;
        }

        // dupe-free 4th mat
        if (dieMatIndex == 4)
        {
            dieSO.surface_shader = DieShaderType.Standard;
            dieSO.surface_smoothness = 0.046f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 3;
        }

        // 5th mat
        if (dieMatIndex == 5)
        {
            // From index 5 on, the index also selects a non-Standard shader type as well as
            // smoothness and normal texture.
            dieSO.surface_shader = DieShaderType.Glitter;
            dieSO.surface_smoothness = 0.68f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 1;
        }

        // 6th mat
        if (dieMatIndex == 6)
        {
            dieSO.surface_shader = DieShaderType.Clear;
            dieSO.surface_smoothness = 1f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 1;
        }

        // 7th mat
        if (dieMatIndex == 7)
        {
            dieSO.surface_shader = DieShaderType.Magic;
            dieSO.surface_smoothness = 0.517f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 0;
        }

        // 8th mat
        if (dieMatIndex == 8)
        {
            // Each index test compares the same value, so at most one block runs.
            dieSO.surface_shader = DieShaderType.Glow;
            dieSO.surface_smoothness = 0.517f;
            dieSO.surface_metallic = false;
            dieSO.surface_normalTexture = 1;
        }
    }
}
