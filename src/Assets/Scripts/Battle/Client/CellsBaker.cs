using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Draws the arena's cells in a few meshes instead of one object per cell (an object of the arena scene; Arena
/// registers its cells with it). The cells that look the same (the same materials) are baked into one mesh,
/// a child object with that set of materials; the cells keep their colliders for the mouse but stop drawing
/// themselves. A cell whose look changes (Cell.Update calls UpdateCell) is rebaked at the end of the frame.
/// Cells hidden by obstacles are left out.
/// </summary>
public class CellsBaker : MonoBehaviour
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CellsBaker));

    private class Batch
    {
        public GameObject go;
        public MeshFilter filter;
        public MeshRenderer renderer;
    }

    private readonly List<Cell> _cells = new List<Cell>();
    private readonly Dictionary<string, Batch> _batches = new Dictionary<string, Batch>();
    /// <summary>The cells drawn by a batch (their own renderers are off for that, not for an obstacle).</summary>
    private readonly HashSet<Cell> _baked = new HashSet<Cell>();
    /// <summary>
    /// RegistrateCells and UpdateCell only set this flag, so several changes in a frame lead to one
    /// bake in LateUpdate.
    /// </summary>
    private bool _dirty;

    public void RegistrateCells(List<Cell> theCells)
    {
        if (theCells == null)
        {
            return;
        }
        foreach (Cell cell in theCells)
        {
            // Nulls and cells already registered are skipped. The bake is marked due even when
            // nothing new was added.
            if (cell != null && !_cells.Contains(cell))
            {
                _cells.Add(cell);
            }
        }
        _dirty = true;
    }

    public void UpdateCell(Cell theCell)
    {
        // A cell that was never registered is ignored.
        if (theCell != null && _cells.Contains(theCell))
        {
            _dirty = true;
        }
    }

    void LateUpdate()
    {
        if (_dirty)
        {
            _dirty = false;
            _bake();
        }
    }

    private void _bake()
    {
        Mesh cellMesh = CellMeshGenerator.getMesh();
        Dictionary<string, List<Cell>> groups = new Dictionary<string, List<Cell>>();
        Dictionary<string, Material[]> groupMaterials = new Dictionary<string, Material[]>();

        foreach (Cell cell in _cells)
        {
            if (cell == null || !cell.gameObject.activeInHierarchy)
            {
                continue;
            }
            Renderer r = cell.GetComponent<Renderer>();
            if (r == null)
            {
                continue;
            }
            // the cell's own renderer is switched off for an obstacle standing on it
            if (!r.enabled && !_isBaked(cell))
            {
                continue;
            }
            // sharedMaterials is used because reading it makes no material copies. The key depends
            // on which materials are used and in what order.
            Material[] mats = r.sharedMaterials;
            string key = _key(mats);
            List<Cell> group;
            if (!groups.TryGetValue(key, out group))
            {
                group = new List<Cell>();
                groups.Add(key, group);
                groupMaterials.Add(key, mats);
            }
            group.Add(cell);
        }

        // drop the batches that no cell looks like any more
        List<string> unused = new List<string>();
        foreach (KeyValuePair<string, Batch> pair in _batches)
        {
            if (!groups.ContainsKey(pair.Key))
            {
                unused.Add(pair.Key);
            }
        }
        foreach (string key in unused)
        {
            Destroy(_batches[key].go);
            _batches.Remove(key);
        }

        foreach (KeyValuePair<string, List<Cell>> pair in groups)
        {
            Batch batch;
            if (!_batches.TryGetValue(pair.Key, out batch))
            {
                batch = new Batch();
                batch.go = new GameObject("baked_cells_" + _batches.Count);
                batch.go.transform.parent = transform;
                batch.filter = batch.go.AddComponent<MeshFilter>();
                batch.renderer = batch.go.AddComponent<MeshRenderer>();
                _batches.Add(pair.Key, batch);
            }
            batch.filter.sharedMesh = _combine(cellMesh, pair.Value);
            batch.renderer.materials = groupMaterials[pair.Key];
            foreach (Cell cell in pair.Value)
            {
                _markBaked(cell);
            }
        }
    }

    private bool _isBaked(Cell theCell)
    {
        return _baked.Contains(theCell);
    }

    private void _markBaked(Cell theCell)
    {
        _baked.Add(theCell);
        theCell.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>One mesh holding the cell mesh at the place of each cell (in world space: the batches are not moved).</summary>
    private static Mesh _combine(Mesh theCellMesh, List<Cell> theCells)
    {
        // Example: a cell mesh of 4 vertices and 6 indices with 3 cells gives 12 vertices and 18
        // indices.
        int vCount = theCellMesh.vertices.Length;
        int tCount = theCellMesh.triangles.Length;
        Vector3[] vertices = new Vector3[vCount * theCells.Count];
        Vector2[] uv = new Vector2[vCount * theCells.Count];
        int[] triangles = new int[tCount * theCells.Count];

        for (int c = 0; c < theCells.Count; ++c)
        {
            Transform t = theCells[c].transform;
            for (int v = 0; v < vCount; ++v)
            {
                // TransformPoint bakes each cell's position, rotation and scale into the vertices.
                vertices[c * vCount + v] = t.TransformPoint(theCellMesh.vertices[v]);
                // When the cell mesh has no uv, its vertices get a zero uv.
                uv[c * vCount + v] = v < theCellMesh.uv.Length ? theCellMesh.uv[v] : Vector2.zero;
            }
            for (int i = 0; i < tCount; ++i)
            {
                // The indices are shifted past the earlier cells' vertices: with 4 vertices per
                // cell, cell 2's indices start at 8.
                triangles[c * tCount + i] = c * vCount + theCellMesh.triangles[i];
            }
        }

        Mesh mesh = new Mesh();
        mesh.name = "baked_cells";
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        return mesh;
    }

    private static string _key(Material[] theMaterials)
    {
        StringBuilder sb = new StringBuilder();
        foreach (Material m in theMaterials)
        {
            // Instance ids 12 and 34 give the key "12|34|", and a null material counts as 0. The
            // same materials in another order make another batch.
            sb.Append(m == null ? 0 : m.GetInstanceID()).Append('|');
        }
        return sb.ToString();
    }
}
