/*
 * Draws one black corner texture at all four screen corners, rotating it 90, 180 and 270 degrees
 * about each rectangle's centre so one image serves every corner.
 */
using UnityEngine;

public class GUICorners : MonoBehaviour
{
    public Texture2D corner;
    public Rect cornerRect;

    void OnGUI()
    {
        GUI.color = Color.black;
        GUI.depth = -5;
        // cornerRect is scaled once and its rectangle is reused. The first copy uses it as given,
        // and later copies move it to the right and bottom edges.
        Rect position = XGUI.GScale(cornerRect);
        Rect texCoords = new Rect(0f, 0f, 1f, 1f);
        GUI.DrawTextureWithTexCoords(position, corner, texCoords);

        // The matrix is saved and restored before each new rotation so the rotations don't add up.
        Matrix4x4 matrix = GUI.matrix;

        position.x = Screen.width - position.width;
        GUIUtility.RotateAroundPivot(90f, position.center);
        GUI.DrawTextureWithTexCoords(position, corner, texCoords);

        GUI.matrix = matrix;

        // x is still at the right edge here, so this copy lands bottom-right. The next step sets x
        // back to 0 for bottom-left.
        position.y = Screen.height - position.height;
        GUIUtility.RotateAroundPivot(180f, position.center);
        GUI.DrawTextureWithTexCoords(position, corner, texCoords);

        GUI.matrix = matrix;

        position.x = 0f;
        GUIUtility.RotateAroundPivot(270f, position.center);
        GUI.DrawTextureWithTexCoords(position, corner, texCoords);
    }
}
