/*
 * Writes each href string passed to OnHrefClicked to the Unity console.
 */
using UnityEngine;

/// <summary>
/// 用于验证超链接点击功能的测试脚本
/// </summary>
public class Test : MonoBehaviour
{
    private void OnHrefClicked(string href)
    {
        Debug.Log("Href clicked: " + href);
    }
}
