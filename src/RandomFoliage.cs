/*
 * Scatters tree and bush prefabs over a rectangle centred on this object plus StartPos. Start
 * splits the area into a grid of cells for each kind. CreateTrees and CreateBushes pick a random
 * prefab and a random offset inside each cell, cast a ray down from Height above the object, and
 * parent a clone at the hit point. Trees are tried in every cell and land on any collider; bushes
 * are tried in about half the cells and only land on the Ground layer. One static random generator
 * is shared by all instances.
 */
using UnityEngine;
using System;

public class RandomFoliage : MonoBehaviour
{
    public GameObject[] Tree;
    public GameObject[] Bushes;
    public Vector2 Size = new Vector2(100, 100);
    public Vector2 StartPos = new Vector2(0, 0);

    public float Height = 10;
    public float TreeSquareSize = 20;
    public float BushSquareSize = 14;
    public float TreeSize = 12;
    public float BushSize = 8;
    public bool WantTrees = true;
    public bool WantBush = true;

    private Vector2 _treeSquareSize = new Vector2();
    private Vector2 _treeBorderWidth = new Vector2();
    private int _treeAmountOfRows;
    private int _treeAmountOfColumns;
    private Vector2 _bushSquareSize = new Vector2();
    private Vector2 _bushBorderWidth = new Vector2();
    private int _bushAmountOfRows;
    private int _bushAmountOfColumns;

    private static System.Random _random = new System.Random();

    void Start()
    {
        // The counts round down, so Size 100 gives 5 tree columns at 20 and 7 bush columns at 14.
        _treeAmountOfColumns = (int)(Size.x / TreeSquareSize);
        _treeAmountOfRows = (int)(Size.y / TreeSquareSize);
        _bushAmountOfColumns = (int)(Size.x / BushSquareSize);
        _bushAmountOfRows = (int)(Size.y / BushSquareSize);

        // Cells are stretched to cover Size exactly, e.g. 100 / 7 gives bush cells of about 14.29.
        _treeSquareSize.x = Size.x / _treeAmountOfColumns;
        _treeSquareSize.y = Size.y / _treeAmountOfRows;
        // This is the room left in a cell after the plant's footprint, from which the random
        // offset is taken; trees get 20 - 12 = 8.
        _treeBorderWidth.x = _treeSquareSize.x - TreeSize;
        _treeBorderWidth.y = _treeSquareSize.y - TreeSize;

        _bushSquareSize.x = Size.x / _bushAmountOfColumns;
        _bushSquareSize.y = Size.y / _bushAmountOfRows;
        _bushBorderWidth.x = _bushSquareSize.x - BushSize;
        _bushBorderWidth.y = _bushSquareSize.y - BushSize;

        // Foliage grows only on instantiated copies, whose section name contains "(Clone)", so the
        // scene template stays bare; a laid copy's root is the generator it is parented to. Both
        // prefab arrays must be non-empty even if only one kind is wanted.
        if (Tree.Length > 0 && Bushes.Length > 0 && (GetComponentInParent<PartScript>().name.Contains("(Clone)")))
        {
            // A border of zero or less, with the cell no larger than the plant, skips that kind
            // entirely.
            if (_treeBorderWidth.x > 0 && _treeBorderWidth.y > 0 && WantTrees)
            {
                CreateTrees();
            }

            if (_bushBorderWidth.x > 0 && _bushBorderWidth.y > 0 && WantBush)
            {
                CreateBushes();
            }
        }
    }

    /// <summary>
    /// Returns the signed angle from v1 to v2 around n, mapped into (0, 360]; a -90 result becomes
    /// 270, and 0 becomes 360.
    /// </summary>
    float Angle360(Vector3 v1, Vector3 v2, Vector3 n)
    {
        float angle = Vector3.Angle(v1, v2);
        float sign = Mathf.Sign(Vector3.Dot(n, Vector3.Cross(v2, v1)));

        float result = angle * sign;
        if (result <= 0)
        {
            return 360 + result;
        }
        return result;
    }

    void OnDrawGizmos()
    {
        // StartPos.y and Size.y map to world z; the box is one unit thick at Height.
        Gizmos.DrawWireCube(transform.position + new Vector3(StartPos.x, Height, StartPos.y), new Vector3(Size.x, 1, Size.y));
    }

    private void CreateTrees()
    {
        // How many different trees there can be
        int treeTypeCount = Tree.Length;
        float maxX = Size.x / 2f;
        float maxZ = Size.y / 2f;

        for (int columnIndex = 0; columnIndex < _treeAmountOfColumns; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < _treeAmountOfRows; rowIndex++)
            {
                int treeIndex = _random.Next(treeTypeCount);
                // The border is truncated before Next, so offsets are whole units from 0 up to the
                // border minus one, e.g. 0 to 7 for trees.
                int tempX = _random.Next((int)_treeBorderWidth.x);
                int tempZ = _random.Next((int)_treeBorderWidth.y);

                // This is the area's left edge plus half a tree, so positions are tree centres.
                // With the object at 0, Size 100 and TreeSize 12 this gives -44, so column 2 with
                // offset 5 lands at x = 40 + 5 - 44 = 1.
                float xOffset = transform.position.x + StartPos.x - maxX + TreeSize / 2f;
                float zOffset = transform.position.z + StartPos.y - maxZ + TreeSize / 2f;
                Vector3 position = new Vector3(
                    (columnIndex * _treeSquareSize.x) + tempX + xOffset,
                    transform.position.y + Height,
                    (rowIndex * _treeSquareSize.y) + tempZ + zOffset);

                RaycastHit info;
                // This ray has no layer mask; if it hits nothing, that cell gets no tree.
                if (Physics.Raycast(position, Vector3.down, out info))
                {
                    // Clone tree
                    GameObject temp = Instantiate(Tree[treeIndex]);
                    temp.transform.parent = transform;
                    temp.transform.position = info.point;
                }
            }
        }
    }

    private void CreateBushes()
    {
        // How many different bushes there can be
        int bushTypeCount = Bushes.Length;
        float maxX = Size.x / 2f;
        float maxZ = Size.y / 2f;

        for (int columnIndex = 0; columnIndex < _bushAmountOfColumns; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < _bushAmountOfRows; rowIndex++)
            {
                // Next(2) yields 0 or 1, giving each cell about even odds of a bush.
                int makeBush = _random.Next(2);
                if (makeBush == 1)
                {
                    int bushIndex = _random.Next(bushTypeCount);
                    int tempX = _random.Next((int)_bushBorderWidth.x);
                    int tempZ = _random.Next((int)_bushBorderWidth.y);

                    float xOffset = StartPos.x - maxX + transform.position.x + BushSize / 2f;
                    float zOffset = StartPos.y - maxZ + transform.position.z + BushSize / 2f;
                    Vector3 position = new Vector3(
                        (columnIndex * _bushSquareSize.x) + tempX + xOffset,
                        transform.position.y + Height,
                        (rowIndex * _bushSquareSize.y) + tempZ + zOffset);

                    // Turns the layer index into a one-bit mask, so the ray only hits colliders on
                    // Ground.
                    int layer = 1 << LayerMask.NameToLayer("Ground");
                    RaycastHit info;
                    if (Physics.Raycast(position, Vector3.down, out info, Mathf.Infinity, layer))
                    {
                        GameObject temp = Instantiate(Bushes[bushIndex]);
                        temp.transform.parent = transform;
                        temp.transform.position = info.point;
                    }
                }
            }
        }
    }
}
