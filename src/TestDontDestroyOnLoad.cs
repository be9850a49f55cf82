using UnityEngine;

/// <summary>
/// オブジェクトと共にスクリプトを別シーンでもキープする機能のデモ
/// Demo on how to keep specific objects when loading a new scene
/// </summary>
public class TestDontDestroyOnLoad : MonoBehaviour
{
    /// <summary>
    /// Called in Awake, so the object is kept from its first scene load on.
    /// </summary>
    void Awake()
    {
        // オブジェクトがシーンと共に自動削除されないようにする
        DontDestroyOnLoad(this.gameObject);
    }
}
