/*
 * Describes one die face as a serializable record of value, display, texture, scale, sound, effect
 * and colour settings. It comes with a field-by-field copy and three factories for numeric, ranged
 * and text faces. The namespace adds three IValue expression nodes: a sum that flattens nested
 * sums into one operand list, a product, and a comma-separated parameter list. Each node computes
 * its Value from its operands on every read rather than caching it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;


[Serializable]
public class DieFaceData
{
    public FaceValueType valueType;
    public int faceValue = 1;
    public int minValue = 1;
    public int maxValue = 6;
    public string stringValue;
    public FaceDisplayType displayType;
    public string stringDisplay;
    public string textureName;
    public bool pipTexture = false;
    public float pipScale = 1f;
    public float faceScale = 1f;
    public float faceSpin = 0f;
    public string soundEffectName = "";
    public string vfxName = "";
    public bool overwriteColour = false;
    public Color customColor = Color.green;

    /// <summary>
    /// Copies each field one by one, so any field added to the class must also be added here or
    /// copies will keep its default. Color is a struct, so the copy gets its own colour value.
    /// </summary>
    public void CopyFrom(DieFaceData copySource)
    {
        this.valueType = copySource.valueType;
        this.faceValue = copySource.faceValue;
        this.minValue = copySource.minValue;
        this.maxValue = copySource.maxValue;
        this.stringValue = copySource.stringValue;
        this.displayType = copySource.displayType;
        this.stringDisplay = copySource.stringDisplay;
        this.textureName = copySource.textureName;
        this.pipTexture = copySource.pipTexture;
        this.pipScale = copySource.pipScale;
        this.faceScale = copySource.faceScale;
        this.faceSpin = copySource.faceSpin;
        this.soundEffectName = copySource.soundEffectName;
        this.vfxName = copySource.vfxName;
        this.overwriteColour = copySource.overwriteColour;
        this.customColor = copySource.customColor;
    }

    /// <summary>
    /// Builds a fixed-number face with every field set explicitly. The range is the face's block of
    /// ten: face 3 gets minValue 21 and maxValue 30, and face 1 gets 1 to 10.
    /// </summary>
    public static DieFaceData NewFace(int faceNumber)
    {
        DieFaceData face = new DieFaceData();
        face.displayType = FaceDisplayType.CopyValue;
        face.valueType = FaceValueType.Number;
        face.faceValue = faceNumber;
        face.stringValue = faceNumber.ToString();
        face.stringDisplay = "";
        face.textureName = "";
        face.pipTexture = false;
        face.pipScale = 1f;
        face.faceScale = 1f;
        face.faceSpin = 0f;
        face.minValue = ((faceNumber - 1) * 10) + 1;
        face.maxValue = faceNumber * 10;
        face.soundEffectName = "";
        face.vfxName = "";
        face.overwriteColour = false;
        face.customColor = Color.green;

        return face;
    }

    /// <summary>
    /// Only the type and bounds are set, so the other fields keep their initializers: faceValue 1,
    /// stringValue and textureName null.
    /// </summary>
    public static DieFaceData NewFace(int faceMin, int FaceMax)
    {
        DieFaceData face = new DieFaceData();
        face.displayType = FaceDisplayType.CopyValue;
        face.valueType = FaceValueType.RandomRange;

        face.minValue = faceMin;
        face.maxValue = FaceMax;

        return face;
    }


    /// <summary>
    /// minValue and maxValue keep their defaults of 1 and 6, and faceValue stays 1.
    /// </summary>
    public static DieFaceData NewFace(string faceText)
    {
        DieFaceData face = new DieFaceData();
        face.displayType = FaceDisplayType.CopyValue;
        face.valueType = FaceValueType.String;

        face.stringValue = faceText;

        return face;
    }

}



namespace B83.ExpressionParser
{
    public class OperationSum : IValue
    {
        private IValue[] m_Values;
        public double Value
        {

            get
            {
                // An empty operand list sums to 0.
                return m_Values.Select(v => v.Value).Sum();
            }
        }
        /// <summary>
        /// Nested sums are spliced in: building a sum from a and the sum of b and c stores [a, b,
        /// c], so ToString prints one flat "( a + b + c )".
        /// </summary>
        public OperationSum(params IValue[] aValues)
        {
            List<IValue> values = new List<IValue>(aValues.Length);
            foreach (var v in aValues)
            {
                var sum = v as OperationSum;
                if (sum == null)
                    values.Add(v);
                else
                    values.AddRange(sum.m_Values);
            }
            m_Values = values.ToArray();
        }
        public override string ToString()
        {
            return "( " + string.Join(" + ", m_Values.Select(v => v.ToString()).ToArray()) + " )";
        }
    }
    public class OperationProduct : IValue
    {
        private IValue[] m_Values;
        public double Value
        {

            get
            {
                // Aggregate has no seed, so a product needs at least one operand; an empty
                // sequence throws InvalidOperationException.
                return m_Values.Select(v => v.Value).Aggregate((v1, v2) => v1 * v2);
            }
        }
        public OperationProduct(params IValue[] aValues)
        {
            // Unlike the sum, nested products are kept as they are, and the given array is stored
            // directly.
            m_Values = aValues;
        }
        public override string ToString()
        {
            return "( " + string.Join(" * ", m_Values.Select(v => v.ToString()).ToArray()) + " )";
        }
    }
    /// <summary>
    /// Class that represends multiple values seperated by a comma. This can for example be used for function parameters.
    /// This class is not supposed to be used by itself.
    /// </summary>
    public class MultiParameterList : IValue
    {
        private IValue[] m_Values;
        public IValue[] Parameters
        {
            get { return m_Values; }
        }
        public double Value
        {
            get
            {
                // Read as a plain value, the list yields only its first operand, or 0 when it is
                // empty; all arguments are available through Parameters.
                return m_Values.Select(v => v.Value).FirstOrDefault();
            }
        }
        public MultiParameterList(params IValue[] aValues)
        {
            m_Values = aValues;
        }
        public override string ToString()
        {
            // No surrounding parentheses here, unlike sum and product.
            return string.Join(", ", m_Values.Select(v => v.ToString()).ToArray());
        }
    }
}
