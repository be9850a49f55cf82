/*
 * On each GUI pass, labels the object that InputToEvent reports as pointed at. The label sits
 * beside the cursor and shows the PhotonView ID, instantiation ID, prefix and ownership.
 */
using UnityEngine;

[RequireComponent(typeof(InputToEvent))]
public class PointedAtGameObjectInfo : MonoBehaviour
{
    void OnGUI()
    {
        if (InputToEvent.goPointedAt != null)
        {
            // GetPhotonView()方法は、ゲームオブジェクトからPhotonViewを取得するための拡張メソッドです
            PhotonView view = InputToEvent.goPointedAt.GetPhotonView();

            // GUI.Label() ブロック作成：マウスの位置の付近にビューIDなどの情報を表示
            if (view != null)
            {
                // GUI y runs top-down while mouse y runs bottom-up, so y is flipped with
                // Screen.height. For example, mouse y 100 on a 600-high screen puts the label top
                // at 485.
                GUI.Label(
                    new Rect(
                        Input.mousePosition.x + 5,
                        Screen.height - Input.mousePosition.y - 15,
                        300,
                        30
                    ),
                    string.Format(
                        "ViewID {0} InstID {1} Lvl {2} {3}",
                        view.viewID,
                        view.instantiationId,
                        view.prefix,
                        view.isSceneView ? "scene" : (view.isMine ? "mine" : "remote")
                    )
                );
            }
        }
    }
}
