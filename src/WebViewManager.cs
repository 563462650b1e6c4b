/*
 * Shows an in-app web view for an account login page and detects a sign-in from its URL.
 * ShowC4MailLogonView recreates the view and loads the login address, while OnWebViewLoadComplete
 * counts successful page loads. Update, called each frame while a view exists, treats a later page
 * at the success address as a sign-in, closes the view on taps outside its border, and swallows
 * input. RenderOnGUI dims the screen behind the view.
 */
using UnityEngine;
using Jet;
using Debug = Jet.Debug;

public class WebViewManager : Singleton<WebViewManager>
{
	public static string C4_LOGIN_URL = Defines.DEBUG_BUILD ? "https://www.mailportal.example/account/login.php" : "https://www.mailportal.example/account/login.php";
	public static string C4_REGISTER_URL = Defines.DEBUG_BUILD ? "https://www.mailportal.example/account/register.php" : "https://www.mailportal.example/account/register.php";
	public static string C4_SUCCESS_URL = Defines.DEBUG_BUILD ? "https://www.mailportal.example/account/login.php" : "https://www.mailportal.example/account/login.php";

	private WebViewManager()
	{

	}

	private Texture2D m_BG;
	private GameObject m_AppRoot;
	private UniWebView m_WebView;
	private int m_Border = 10;
	private int m_PagesLoaded = 0;

	public void Init(GameObject appRoot)
	{
		m_AppRoot = appRoot;
		// The border is 15 percent of the shorter screen side, for example 162 pixels on a 1920 by
		// 1080 screen. It sets both the view's insets and the tap-to-close margin.
		m_Border = (int)(Mathf.Min( Screen.width,Screen.height) * 0.15f);
	}

	public void OpenC4MailRegister()
	{
		Application.OpenURL(WebViewManager.C4_REGISTER_URL);
	}

	public void Update ()
	{
		if (m_WebView != null)
		{
			Jet.Debug.Log ("WV URL:"+m_WebView.currentUrl);

			// The login page is loaded from the success address too, so only a later page there is a sign-in.
			if (m_PagesLoaded > 1 && m_WebView.currentUrl.Contains(WebViewManager.C4_SUCCESS_URL))
			{
				// New used account that we have signed in.
				PlayerProfile.Instance().SetLoggedIntoC4Mail();
				DestroyWebView();
			}
			else if (Input.GetMouseButtonDown(0))
			{
				Vector2 mousePos = Input.mousePosition;

				// A press in the margin outside the inset view closes it.
				if (mousePos.x < m_Border ||  mousePos.y < m_Border ||  mousePos.x > Screen.width-m_Border ||  mousePos.y > Screen.height - m_Border)
				{
					DestroyWebView();
				}
			}

			if (CameraController.GetInstance() != null)
			{
				CameraController.GetInstance().SetMenusHasTouch();
			}

			// Input is consumed every frame while the view is open, so game controls behind it do
			// not react.
			InputManager.Instance().ConsumeInput();
		}
	}

	public void ShowC4MailLogonView()
	{
		DebugMenu.Instance().Close();
		RecreateWebView();

		// all sides are pushed inward by 'border' px
		m_WebView.insets = new UniWebViewEdgeInsets( m_Border, m_Border, m_Border, m_Border);
		m_WebView.Stop();
		m_WebView.Load(WebViewManager.C4_LOGIN_URL );
		// Show with a fade in transition
		m_WebView.Show(true, UniWebViewTransitionEdge.None, 0.4f, null);
	}

	void RecreateWebView()
	{
		if (m_WebView != null)
		{
			Object.Destroy(m_WebView.gameObject);
			m_WebView = null;
		}

		// Reset so each new view needs more than one successful load of its own before a sign-in
		// can be detected.
		m_PagesLoaded = 0;
		// Create a new web view game object and attach the UniWebView component.
		GameObject webViewPrefab = Resources.Load("Prefabs/SceneSetup/WebView") as GameObject;

		if (webViewPrefab != null)
		{
			GameObject webViewGO = (GameObject)GameObject.Instantiate (webViewPrefab);
			m_WebView = webViewGO.GetComponent<UniWebView>();
		}

		m_WebView.SetBackgroundColor(Color.grey);
		m_WebView.HideToolBar(true);

		m_WebView.OnReceivedMessage += OnReceivedWebViewMessage;
		m_WebView.OnLoadComplete += OnWebViewLoadComplete;
	}

	void OnReceivedWebViewMessage (UniWebView webView, UniWebViewMessage message)
	{
		UnityEngine.Debug.Log ( "OnReceivedWebViewMessage MSG:" + message.rawMessage);
	}

	void OnWebViewLoadComplete (UniWebView webView, bool success, string errorMessage)
	{
		UnityEngine.Debug.Log ( "OnWebViewLoadComplete MSG:" + errorMessage + " Success:" + success + " newurl:" + webView.url);
		if (success)
		{
			++m_PagesLoaded;
		}
	}

	/// <summary>
	/// Lazily builds an 8 by 8 grey texture at half alpha and stretches it over the whole screen
	/// while a view is open. GUI drawing like this only works when called from an OnGUI pass.
	/// </summary>
	public void RenderOnGUI()
	{
		if (m_WebView != null)
		{
			if (m_BG == null)
			{
				Color col = Color.grey;
				col.a = 0.5f;

				m_BG = new Texture2D(8, 8);
				for (int x = 0; x < m_BG.width; ++x)
				{
					for (int y = 0; y < m_BG.height; ++y)
					{
						m_BG.SetPixel (x, y, col);
					}
				}
				m_BG.Apply ();
			}

			GUI.DrawTexture(new Rect(new Vector2(), new Vector2 (Screen.width, Screen.height)), m_BG);
		}
	}

	void DestroyWebView ()
	{
		if (m_WebView != null)
		{
			Object.Destroy(m_WebView.gameObject);
			m_WebView = null;
		}
	}
}
