using UnityEngine;

/// <summary>
/// Builds the one mesh that every hex cell of the arena shares (for its MeshFilter and its MeshCollider):
/// a flat hexagon in the XZ plane around the cell's centre, pointy at the top, so that the neighbours
/// RIGHT and LEFT lie along X and the others at +-60 degrees (see Neighbors).
/// Arena.Awake creates it with the distance between the centres of neighbour cells from the arena's grid.
/// </summary>
public static class CellMeshGenerator
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CellMeshGenerator));

    /// <summary>The distance used when the mesh is asked for before createMesh.</summary>
    public const float DefaultDistance = 1.0f;

    private static Mesh _mesh;
    private static float _distance;

    /// <summary>The distance between the centres of neighbour cells the current mesh was built for.</summary>
    public static float distance
    {
        get { return _distance; }
    }

    /// <summary>(Re)builds the cell mesh: a hexagon whose edges touch the edges of the neighbours theDistance away.</summary>
    public static void createMesh(float theDistance)
    {
        if (theDistance <= 0.0f)
        {
            _log.Error("CellMeshGenerator.createMesh(): bad distance between cells {0}, using {1}", theDistance, DefaultDistance);
            theDistance = DefaultDistance;
        }

        // circumradius of a regular hexagon whose opposite edges are theDistance apart
        float radius = theDistance / Mathf.Sqrt(3.0f);

        Vector3[] vertices = new Vector3[7];
        Vector2[] uv = new Vector2[7];
        vertices[0] = Vector3.zero;
        uv[0] = new Vector2(0.5f, 0.5f);
        for (int i = 0; i < 6; ++i)
        {
            // corners at 30, 90, 150, 210, 270, 330 degrees: the edge between corners i and i+1 faces 60 * i + 60
            float angle = (30.0f + 60.0f * i) * Mathf.Deg2Rad;
            float x = Mathf.Cos(angle);
            float z = Mathf.Sin(angle);
            vertices[i + 1] = new Vector3(x * radius, 0.0f, z * radius);
            uv[i + 1] = new Vector2(0.5f + x * 0.5f, 0.5f + z * 0.5f);
        }

        int[] triangles = new int[18];
        for (int i = 0; i < 6; ++i)
        {
            // clockwise seen from above (+Y), the front face in Unity
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = 1 + (i + 1) % 6;
            triangles[i * 3 + 2] = 1 + i;
        }

        if (_mesh == null)
        {
            _mesh = new Mesh();
            _mesh.name = "arena_cell";
        }
        else
        {
            _mesh.Clear();
        }
        _mesh.vertices = vertices;
        _mesh.uv = uv;
        _mesh.triangles = triangles;
        _mesh.RecalculateBounds();
        _distance = theDistance;
    }

    /// <summary>The shared cell mesh (built with the default distance if createMesh was not called yet).</summary>
    public static Mesh getMesh()
    {
        if (_mesh == null)
        {
            createMesh(DefaultDistance);
        }
        return _mesh;
    }
}
