/*
 * Defines a named, numbered text style as a ScriptableObject asset. Its CustomStyleFont holds
 * TextMeshPro settings: font asset, color, alignment, point size, auto-size bounds, overflow mode
 * and four spacing values. CustomStyle exposes the font object read-only, but every setting on it
 * has a public setter, so callers change the settings in place and cannot replace the object. Name
 * and ID are serialized and settable. TemporaryName is a private field without SerializeField, so
 * Unity does not save it with the asset.
 */
using System;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.CustomStyles
{
    [Serializable]
    public sealed class CustomStyle : ScriptableObject
    {
        private string _temporaryName;

        [SerializeField] 
        private CustomStyleFont _font;
        [SerializeField] 
        private string _name;
        [SerializeField]
        private int _id;

        public CustomStyleFont Font => _font;
        public string Name { get => _name; set => _name = value; }
        public string TemporaryName { get => _temporaryName; set => _temporaryName = value; }
        public int ID { get => _id; set => _id = value; }
    }

    /// <summary>
    /// A plain serializable class, so it is stored inline inside the CustomStyle asset and is not
    /// an asset of its own.
    /// </summary>
    [Serializable]
    public sealed class CustomStyleFont
    {
        [SerializeField] 
        private TMP_FontAsset _fontAsset;
        [SerializeField] 
        private Color _color;
        [SerializeField] 
        private TextAlignmentOptions _alignmentOptions;
        [SerializeField] 
        private float _pointSize;
        [SerializeField]
        private bool _autoSize;
        /// <summary>
        /// The auto-size bounds are whole numbers, unlike the float point size.
        /// </summary>
        [SerializeField] 
        private int _autoSizeMin;
        [SerializeField] 
        private int _autoSizeMax;
        [SerializeField] 
        private TextOverflowModes _overFlow;
        [SerializeField] 
        private float _characterSpacing;
        [SerializeField] 
        private float _wordSpacing;
        [SerializeField] 
        private float _lineSpacing;
        [SerializeField]
        private float _paragraphSpacing;

        public TMP_FontAsset FontAsset { get => _fontAsset; set => _fontAsset = value; }
        public Color Color { get => _color; set => _color = value; }
        public TextAlignmentOptions AlignmentOptions { get => _alignmentOptions; set => _alignmentOptions = value; }
        public float PointSize { get => _pointSize; set => _pointSize = value; }
        public bool AutoSize { get => _autoSize; set => _autoSize = value; }
        public int AutoSizeMin { get => _autoSizeMin; set => _autoSizeMin = value; }
        public int AutoSizeMax { get => _autoSizeMax; set => _autoSizeMax = value; }
        public TextOverflowModes OverFlow { get => _overFlow; set => _overFlow = value; }
        public float CharacterSpacing { get => _characterSpacing; set => _characterSpacing = value; }
        public float WordSpacing { get => _wordSpacing; set => _wordSpacing = value; }
        public float LineSpacing { get => _lineSpacing; set => _lineSpacing = value; }
        public float ParagraphSpacing { get => _paragraphSpacing; set => _paragraphSpacing = value; }
    }
}
