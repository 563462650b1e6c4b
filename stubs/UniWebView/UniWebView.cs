// Stand-in for the UniWebView plugin (UniWebView, UniWebViewMessage, UniWebViewEdgeInsets, UniWebViewTransitionEdge): loads nothing and reports no page.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UniWebViewTransitionEdge
{
    None = 0,
    Top,
    Left,
    Bottom,
    Right
}

public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public struct UniWebViewMessage
{
    public string rawMessage { get; private set; }
    public string path { get; private set; }
    public Dictionary<string, string> args { get; private set; }
}

public class UniWebView : MonoBehaviour
{
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);

    // Never raised: no page is ever loaded.
    public event ReceivedMessageDelegate OnReceivedMessage { add { } remove { } }
    public event LoadCompleteDelegate OnLoadComplete { add { } remove { } }

    UniWebViewEdgeInsets m_Insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
    string m_Url = "";

    public UniWebViewEdgeInsets insets { get { return m_Insets; } set { m_Insets = value; } }

    // The address last asked for; no page is ever loaded from it.
    public string url { get { return m_Url; } set { m_Url = value ?? ""; } }

    // No page is ever loaded, so there is no current address.
    public string currentUrl { get { return ""; } }

    public void Load(string aUrl)
    {
        url = aUrl;
    }

    public void Stop()
    {
    }

    public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
    {
        if (finishAction != null)
        {
            finishAction();
        }
    }

    public void SetBackgroundColor(Color color)
    {
    }

    public void HideToolBar(bool animate)
    {
    }
}
