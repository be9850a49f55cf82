using UnityEngine;

/// <summary>
/// Clickが検知された際オブジェクトを消すスクリプト
/// </summary>
public class OnClickDestroy : Photon.MonoBehaviour
{
    public bool DestroyByRpc;       //RpcによってDestroyを実施するか否か
    public GameObject destroyThis;      // 削除するオブジェクトを指定 何も指定しなければ、Attachされているオブジェクトが削除

    /// <summary>
    /// ManualPhotonViewAllocator sets DestroyByRpc for objects created with a manually allocated
    /// view ID.
    /// </summary>
    void OnClick()
    {
        // Rpcを使わない場合
        if (DestroyByRpc == false)
        {
            // Photonで削除
            if (this.GetComponent<PhotonView>())
            {
                // PhotonNetwork.Destroy removes the object on all clients; the plain Destroy below
                // only affects this client.
                PhotonNetwork.Destroy(destroyThis ? destroyThis : this.gameObject);
            }
            // Unityで削除
            else
            {
                Destroy(destroyThis ? destroyThis : this.gameObject);
            }
        }
        else
        {
            //Rpc削除
            photonView.RPC("DestroyRpc", PhotonTargets.AllBuffered);
        }
    }

    //An RPC defined through monobehaviour, which will get the instantiate clicked game object killed
    [RPC]
    public void DestroyRpc()
    {
        // Runs on every client through the buffered RPC, and each one frees the view ID locally.
        Destroy((destroyThis != null) ? destroyThis : this.gameObject);
        PhotonNetwork.UnAllocateViewID(photonView.viewID);  //IDをアンロードするための処理
    }
}
