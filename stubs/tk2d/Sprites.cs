// Stand-in for 2D Toolkit's sprites, sprite collections and text mesh (the library is not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
    public string name;
    public Vector3[] positions;
    public Vector3[] normals;
    public Vector4[] tangents;

    // Blank placeholder art: a plain width x height rectangle centred on the sprite's origin.
    internal static tk2dSpriteDefinition Rectangle(string name, float width, float height)
    {
        float x = width * 0.5f, y = height * 0.5f;
        tk2dSpriteDefinition def = new tk2dSpriteDefinition();
        def.name = name;
        def.positions = new Vector3[] { new Vector3(-x, -y, 0), new Vector3(x, -y, 0), new Vector3(-x, y, 0), new Vector3(x, y, 0) };
        def.normals = new Vector3[4];
        def.tangents = new Vector4[4];
        for (int i = 0; i < 4; i++)
        {
            def.normals[i] = new Vector3(0, 0, -1);
            def.tangents[i] = new Vector4(1, 0, 0, -1);
        }
        return def;
    }

    internal Bounds GetBounds()
    {
        if (positions == null || positions.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        Vector3 min = positions[0], max = positions[0];
        foreach (Vector3 p in positions)
        {
            min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
            max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    /// <summary>
    /// This stub always returns itself; in 2D Toolkit, inst resolves to the collection actually
    /// loaded for the platform.
    /// </summary>
    public tk2dSpriteCollectionData inst { get { return this; } }

    public int GetSpriteIdByName(string name)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
        return -1;
    }

    // Host side: a collection holding one blank rectangle per sprite name (all of one size).
    public static tk2dSpriteCollectionData Create(string name, string[] spriteNames, float width, float height)
    {
        tk2dSpriteCollectionData data = Create(name);
        foreach (string s in spriteNames) data.AddDefinition(s, width, height);
        return data;
    }

    // Host side: a collection of blank rectangles, each with its own size.
    public static tk2dSpriteCollectionData Create(string name, params (string name, float width, float height)[] sprites)
    {
        tk2dSpriteCollectionData data = Create(name);
        foreach (var s in sprites) data.AddDefinition(s.name, s.width, s.height);
        return data;
    }

    static tk2dSpriteCollectionData Create(string name)
    {
        GameObject go = new GameObject(name);
        tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
        Host.MarkPrefab(go);
        return data;
    }

    // Host side: adds a blank rectangle named name (an existing name keeps its definition); returns its id.
    public int AddDefinition(string name, float width, float height)
    {
        int id = GetSpriteIdByName(name);
        if (id >= 0) return id;
        List<tk2dSpriteDefinition> defs = new List<tk2dSpriteDefinition>(spriteDefinitions);
        defs.Add(tk2dSpriteDefinition.Rectangle(name, width, height));
        spriteDefinitions = defs.ToArray();
        return defs.Count - 1;
    }
}

public abstract class tk2dBaseSprite : MonoBehaviour
{
    [SerializeField] protected tk2dSpriteCollectionData collection;
    [SerializeField] protected int _spriteId;
    [SerializeField] protected Color _color = new Color(1, 1, 1, 1);
    [SerializeField] protected Vector3 _scale = new Vector3(1, 1, 1);

    public tk2dSpriteCollectionData Collection
    {
        get { return collection; }
        set { collection = value; Build(); }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set { _spriteId = value; Build(); }
    }

    public Color color
    {
        get { return _color; }
        // Setting the colour only stores it here; 2D Toolkit also pushes the new colour into the
        // sprite's mesh.
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; Build(); }
    }

    internal tk2dSpriteDefinition CurrentDefinition
    {
        get
        {
            if (collection == null || _spriteId < 0 || _spriteId >= collection.spriteDefinitions.Length) return null;
            return collection.spriteDefinitions[_spriteId];
        }
    }

    public static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId) where T : tk2dBaseSprite
    {
        T sprite = go.AddComponent<T>();
        EnsureRenderer(go);
        sprite.collection = spriteCollection;
        sprite._spriteId = spriteId;
        sprite.Build();
        return sprite;
    }

    static void EnsureRenderer(GameObject go)
    {
        if (go.GetComponent<Renderer>() == null) go.AddComponent<MeshRenderer>();
    }

    protected void Awake()
    {
        EnsureRenderer(gameObject);
        Build();
    }

    public bool SetSprite(string spriteName)
    {
        int id = collection != null ? collection.GetSpriteIdByName(spriteName) : -1;
        if (id < 0)
        {
            Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
            return false;
        }
        SetSprite(id);
        return true;
    }

    public void SetSprite(int newSpriteId)
    {
        _spriteId = newSpriteId;
        Build();
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        if (newCollection != null) collection = newCollection;
        SetSprite(newSpriteId);
    }

    // Local bounds of the current definition, times scale.
    public virtual Bounds GetBounds()
    {
        tk2dSpriteDefinition def = CurrentDefinition;
        if (def == null) return new Bounds(Vector3.zero, Vector3.zero);
        Bounds b = def.GetBounds();
        return new Bounds(Mul(b.center, _scale), Abs(Mul(b.size, _scale)));
    }

    internal static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
    internal static Vector3 Abs(Vector3 a) { return new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z)); }

    void Build()
    {
        if (CurrentDefinition != null) UpdateVertices();
    }

    protected virtual void UpdateVertices() { }
}

public class tk2dSprite : tk2dBaseSprite
{
    [NonSerialized] Vector3[] meshVertices;
    [NonSerialized] Vector3[] meshNormals;
    [NonSerialized] Vector4[] meshTangents;

    public int GetNumVertices()
    {
        tk2dSpriteDefinition def = CurrentDefinition;
        return def == null || def.positions == null ? 0 : def.positions.Length;
    }

    protected override void UpdateVertices()
    {
        tk2dSpriteDefinition def = CurrentDefinition;
        if (def == null || def.positions == null) return;
        int n = GetNumVertices();
        int nn = def.normals != null && def.normals.Length > 0 ? n : 0;
        int nt = def.tangents != null && def.tangents.Length > 0 ? n : 0;
        if (meshVertices == null || meshVertices.Length != n) meshVertices = new Vector3[n];
        if (meshNormals == null || meshNormals.Length != nn) meshNormals = new Vector3[nn];
        if (meshTangents == null || meshTangents.Length != nt) meshTangents = new Vector4[nt];
        // The vertices, normals and tangents are only computed into these arrays; unlike 2D
        // Toolkit, no Mesh is built or rendered.
        SetPositions(meshVertices, meshNormals, meshTangents);
    }

    protected virtual void SetPositions(Vector3[] positions, Vector3[] normals, Vector4[] tangents)
    {
        tk2dSpriteDefinition def = CurrentDefinition;
        for (int i = 0; i < positions.Length; i++) positions[i] = Mul(def.positions[i], _scale);
        for (int i = 0; i < normals.Length; i++) normals[i] = def.normals[i];
        for (int i = 0; i < tangents.Length; i++) tangents[i] = def.tangents[i];
    }
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50, 50);

    public Vector2 dimensions
    {
        get { return _dimensions; }
        // Setting dimensions only stores the value in this stub; 2D Toolkit rebuilds the sliced
        // sprite's mesh.
        set { _dimensions = value; }
    }

    // Lower-left anchored box of dimensions pixels, times scale.
    public override Bounds GetBounds()
    {
        Vector3 size = Mul(new Vector3(_dimensions.x, _dimensions.y, 0), _scale);
        return new Bounds(size * 0.5f, Abs(size));
    }
}

public class tk2dTextMesh : MonoBehaviour
{
    /// <summary>
    /// Text size is estimated from these fixed sizes for every character, unlike 2D Toolkit, which
    /// measures each glyph from the font data.
    /// </summary>
    const float GlyphWidth = 32f;
    const float LineHeight = 48f;

    [SerializeField] string _text = "";
    [SerializeField] Color _color = new Color(1, 1, 1, 1);
    [SerializeField] Vector3 _scale = new Vector3(1, 1, 1);
    [NonSerialized] Bounds meshBounds;

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    // Rebuilds the mesh extents for the current text and scale.
    public void Commit()
    {
        meshBounds = GetEstimatedMeshBoundsForString(_text);
    }

    // Upper-left anchored: widest line x glyph width, lines x line height, times scale.
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        string[] lines = (str ?? "").Split('\n');
        int widest = 0;
        foreach (string l in lines) widest = Math.Max(widest, l.Length);
        float w = widest * GlyphWidth * _scale.x, h = lines.Length * LineHeight * _scale.y;
        return new Bounds(new Vector3(w * 0.5f, -h * 0.5f, 0), new Vector3(Mathf.Abs(w), Mathf.Abs(h), 0));
    }
}
