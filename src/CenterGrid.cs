/*
 * On click, springs the parent grid so that this object lands on centerTarget's position.
 */
using UnityEngine;

public class CenterGrid : MonoBehaviour {

    private UIGrid grid;
    public Transform centerTarget;

    

    void Start()
    {
        grid = NGUITools.FindInParents<UIGrid>(gameObject);
            
    }

    void OnClick()
    {
        Center();
    }

    public void Center()
    {
        // Subtracts this object's offset from the grid from the target: target (0,0), self (3,1)
        // and grid (1,0) give (-2,-1).
        Vector3 vec = centerTarget.position - (transform.position - grid.transform.position);
        vec.z = grid.transform.position.z;

        // Converted to the grid parent's local space because the spring drives a local position.
        vec = grid.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(vec);

        SpringPosition.Begin(grid.gameObject, vec, 7);
    }
}
