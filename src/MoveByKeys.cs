/*
 * Moves the object on the horizontal plane with the WASD keys at speed units per second. This
 * happens only on the client that owns the PhotonView, because Start disables the component on
 * every other client.
 */
using UnityEngine;

/// <summary>
/// キーに適した移動
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class MoveByKeys : Photon.MonoBehaviour
{
    // 移動スピード
    public float speed = 10.0f;

    void Update()
    {
        // 左移動
        if (Input.GetKey(KeyCode.A))
        {
            // Scaling by Time.deltaTime makes the movement independent of frame rate. Holding A
            // and D together cancels out.
            transform.position += Vector3.left * (speed * Time.deltaTime);
        }

        // 右移動
        if (Input.GetKey(KeyCode.D))
        {
            transform.position += Vector3.right * (speed * Time.deltaTime);
        }

        // 前操作
        if (Input.GetKey(KeyCode.W))
        {
            transform.position += Vector3.forward * (speed * Time.deltaTime);
        }

        // 後ろ操作
        if (Input.GetKey(KeyCode.S))
        {
            transform.position += Vector3.back * (speed * Time.deltaTime);
        }
    }

    //自分のオブジェクトだけを操ることが出来るように制限
    void Start()
    {
        this.enabled = photonView.isMine;
    }
}
