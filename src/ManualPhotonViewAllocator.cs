/*
 * Reserves one network view ID and sends it in a buffered RPC, so every client, including ones
 * that join later, runs InstantiateRpc and spawns its own copy of Prefab under that shared ID.
 */
using UnityEngine;

/// <summary>
/// 説明欄 : シーンに存在するマニュアル実体化オブジェクト生成用オブジェクトについて
/// ゲームオブジェクトにアタッチされた状態でAllocateManualPhotonView()メソッドが呼び出されると
/// InstantiateRpcメソッドを呼んだRPCを全てのクライアントで実行します
/// </summary>

[RequireComponent(typeof(PhotonView))]
public class ManualPhotonViewAllocator : MonoBehaviour
{
    public GameObject Prefab;       // 生成するオブジェクトのPrefab  ※シーン上のオブジェクト生成用オブジェクトが持つ

    public void AllocateManualPhotonView()
    {
        //PhotonViewコンポーネントを取得
        PhotonView view = this.gameObject.GetPhotonView();
        if (view == null)
        {
            Debug.LogError("Can't do manual instantiation without PhotonView component.");
            return;
        }

        //PhotonViewIDを割り当て
        int id = PhotonNetwork.AllocateViewID();
        view.RPC("InstantiateRpc", PhotonTargets.AllBuffered, id);
    }

    /// <summary>
    /// 生成する際のView IDをセットする。
    /// </summary>
    /// <param name="viewID">表示ID.</param>
    [RPC]
    public void InstantiateRpc(int viewID)
    {
        // Each copy appears five units above InputToEvent.inputHitPos as read on the receiving
        // client; for example, a hit at (2,0,3) spawns at (2,5,3).
        GameObject go = Instantiate(Prefab, InputToEvent.inputHitPos + new Vector3(0, 5, 0), Quaternion.identity) as GameObject;

        go.GetPhotonView().viewID = viewID;

        OnClickDestroy comp = go.GetComponent<OnClickDestroy>();
        // With this set, a click on the copy removes it on all clients through DestroyRpc.
        comp.DestroyByRpc = true;
    }
}
