/*
 * Builds a scrolling credits roll from three SVG text templates and takes over the shared camera
 * while the page is open. Instance looks up the templates and the scroll root, then InitCredits
 * measures each template and calls AddCredit once per line. AddCredit clones a template under the
 * scroll root and advances m_ContentOffset by that type's row height. EnterPage saves the camera's
 * rotation, position and field of view before replacing them, and ExitPage writes them back, so
 * the two calls must be paired. Process moves the root toward smaller Y each frame and resets it
 * to its start once the whole roll has passed m_TopY.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerCredits : MenuLayer
{
	/// <summary>
	/// Selects both the template that AddCredit clones and the row height it advances by.
	/// </summary>
	private enum CreditType
	{
		eTitle,
		eHeader,
		eBody
	};

	/// <summary>
	/// Saved in EnterPage and restored in ExitPage. These defaults only matter if ExitPage runs
	/// without an earlier EnterPage.
	/// </summary>
	private Quaternion m_OldCameraRot = Quaternion.identity;
	private Vector3 m_OldCameraPos = new Vector3();
	private float m_OldCameraFov = 1.0f;
	/// <summary>
	/// True from EnterPage until ExitPage, and readable without a reference to this layer.
	/// </summary>
	static public bool s_open = false;

	// Needs to be cached off for extra elements...
	private SVGText m_bodyTemplate;
	private SVGText m_headerTemplate;
	private SVGText m_titleTemplate;

	/// <summary>
	/// Parent of every cloned credit line, so moving it scrolls the whole roll.
	/// </summary>
	private SVGEntity m_ScrollRoot = null;
	/// <summary>
	/// Row heights come from each template's bounds times 1.5 and are set in InitCredits.
	/// </summary>
	private float m_bodyHeight = 0;
	private float m_headerHeight = 0;
	private float m_titleHeight = 0;
	/// <summary>
	/// Running Y for the next line. After InitCredits it holds the end of the content, which
	/// Process uses to detect that the roll has finished.
	/// </summary>
	private float m_ContentOffset = 0.0f;

	public override bool Instance()
	{
		bool result = base.Instance();

		m_bodyTemplate = GetSVGResource().FindText("bodyTemplate");
		m_headerTemplate = GetSVGResource().FindText("headerTemplate");
		m_titleTemplate = GetSVGResource().FindText("titleTemplate");
		m_ScrollRoot = GetSVGResource().Find("Scroll_Null");

		// InitCredits dereferences all three templates and the scroll root, so it has to run after
		// the lookups above.
		InitCredits();

		return result;
	}

	private void InitCredits()
	{
		Vector2 min, max;

		// Body Height
		m_bodyTemplate.GetBounds( out min, out max );
		// Abs makes the order of min and max irrelevant. For example, bounds from y=10 to y=30
		// give 20 * 1.5 = 30 units per body row.
		m_bodyHeight = Mathf.Abs( min.y - max.y ) * 1.5f;

		// Header Height
		m_headerTemplate.GetBounds(out min, out max);
		m_headerHeight = Mathf.Abs(min.y - max.y) * 1.5f;

		// Title Height
		m_titleTemplate.GetBounds(out min, out max);
		m_titleHeight = Mathf.Abs(min.y - max.y) * 1.5f;

		// Starting point
		m_ContentOffset = -150;

		// Empty strings still add a row and advance the offset, which is how the padding rows
		// work. The type chosen for a blank row sets the size of the gap.
		AddCredit("CREDITS", CreditType.eTitle);

		// padding
		AddCredit( "", CreditType.eHeader );

		AddCredit("NORTHGATE STUDIO", CreditType.eTitle);

		// padding
		AddCredit("", CreditType.eHeader);

		// CREATIVE DIRECTION
		AddCredit("CREATIVE DIRECTION", CreditType.eHeader);
		AddCredit("Alex Marlowe", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// TECHNICAL DIRECTOR
		AddCredit("TECHNICAL DIRECTOR", CreditType.eHeader);
		AddCredit("Sam Thornbury", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// LEAD DESIGN / PRODUCER
		AddCredit("LEAD DESIGN / PRODUCER", CreditType.eHeader);
		AddCredit("Harlan", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// LEAD PROGRAMMER
		AddCredit("LEAD PROGRAMMER", CreditType.eHeader);
		AddCredit("Jordan Wexley", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// PROGRAMMER
		AddCredit("PROGRAMMER", CreditType.eHeader);
		AddCredit("Casey Lindqvist", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// LEAD ART
		AddCredit("LEAD ART", CreditType.eHeader);
		AddCredit("Morgan Tate", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// ART
		AddCredit("ART", CreditType.eHeader);
		AddCredit("Elliot Crane ", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);
		// Two blank rows of different types in a row leave a gap of one body height plus one
		// header height between sections.
		AddCredit("", CreditType.eHeader);

		AddCredit("LANTERN PICTURES", CreditType.eTitle);

		// padding
		AddCredit("", CreditType.eHeader);

		// HEAD OF DIGITAL
		AddCredit("HEAD OF DIGITAL", CreditType.eHeader);
		AddCredit("Dana Whitcombe", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// EDEN SERIES EDITOR
		AddCredit("EDEN SERIES EDITOR", CreditType.eHeader);
		AddCredit("Pat Renner", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);
		AddCredit("", CreditType.eHeader);

		AddCredit("BROADCAST PARTNER", CreditType.eTitle);

		// padding
		AddCredit("", CreditType.eHeader);

		// EXECUTIVE PRODUCER
		AddCredit("EXECUTIVE PRODUCER", CreditType.eHeader);
		AddCredit("Lee Osgood", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// PR & MARKETING MANAGER
		AddCredit("PR & MARKETING MANAGER", CreditType.eHeader);
		AddCredit("Quinn Halloway", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);

		// GAMES COMMISSIONER
		AddCredit("GAMES COMMISSIONER", CreditType.eHeader);
		AddCredit("Reese Harland", CreditType.eBody);

		// padding
		AddCredit("", CreditType.eBody);
		// Four more blank body rows widen the gap before the thanks header.
		AddCredit("", CreditType.eBody);
		AddCredit("", CreditType.eBody);
		AddCredit("", CreditType.eBody);

		// THANKS TO
		AddCredit("THANKS TO:", CreditType.eHeader);

		// The whole list is one row, so the offset advances by a single body height however long
		// this string is.
		AddCredit("Avery Holt, Blake Merrin, Cameron Vale, Devon Ashgrove, Emery Stroud, Finley Okafor, Gray Tennant, Hayden Pruitt, Indigo Marsh, Jules Carrow, Kendall Rooke, Logan Fairweather, Micah Drummond, Noel Brightwater, Oakley Penhale, Parker Lisle, Riley Quenby, Sawyer Colburn, Taylor Wrenfield, Val Hargreave", CreditType.eBody);

		// padding at the end
		AddCredit("", CreditType.eBody);
	}

	/// <summary>
	/// Each row is placed at the current offset before the offset is advanced. For example,
	/// starting at -150 with a title height of 45, "CREDITS" sits at -150 and the next row at -105.
	/// </summary>
	void AddCredit( string text, CreditType type )
	{
		SVGText source = null;
		float height = 0;

		// There is no default case. All three enum values are handled, so source is set for every
		// CreditType.
		switch( type )
		{
		case CreditType.eTitle:
			source = m_titleTemplate;
			height = m_titleHeight;
			break;
		case CreditType.eHeader:
			source = m_headerTemplate;
			height = m_headerHeight;
			break;
		case CreditType.eBody:
			source = m_bodyTemplate;
			height = m_bodyHeight;
			break;
		}

		SVGText credit = new SVGText( source );
		m_ScrollRoot.AddChild( credit );

		credit.SetText( text );
		credit.SetPosition( new Vector2( 0, m_ContentOffset ) );
		m_ContentOffset += height;
	}

	public override void EnterPage ()
	{
		// Resets the roll to m_BotY plus two title heights, the same position Process uses when it
		// wraps.
		m_ScrollRoot.SetPositionY( MenuLayer.m_BotY + m_titleHeight * 2.0f );

		// Setup the camera for a nice clear blue screen
		m_OldCameraRot = CameraController.GetInstance().transform.rotation;
		m_OldCameraPos = CameraController.GetInstance().transform.position;
		m_OldCameraFov = CameraController.GetInstance().GetCamera().fieldOfView;

		// Replaces the camera transform with identity rotation at (0,100,0) and a 1 degree field
		// of view, then disables the camera.
		CameraController.GetInstance().transform.rotation = Quaternion.identity;
		CameraController.GetInstance().transform.position = new Vector3(0.0f, 100.0f, 0.0f);
		CameraController.GetInstance().GetCamera().fieldOfView = 1.0f;
		CameraController.GetInstance().GetCamera().enabled = false;

		s_open = true;

		CameraController.GetInstance().SetCreditsOverride( true );

		base.EnterPage ();
	}

	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		CameraController.GetInstance().transform.rotation = m_OldCameraRot;
		CameraController.GetInstance().transform.position = m_OldCameraPos;
		CameraController.GetInstance().GetCamera().fieldOfView = m_OldCameraFov;
		CameraController.GetInstance().GetCamera().enabled = true;

		CameraController.GetInstance().SetCreditsOverride( false );
		s_open = false;

		// The camera and s_open are restored before the base call, so they are reset even when
		// base.ExitPage returns false.
		if( !base.ExitPage(action) ) return false;
		return true;
	}
	
	public override bool Animate ()
	{
		return base.Animate ();
	}

	public override void Process()
	{
		base.Process();

		// Runs every frame before the focus check, so it happens even when this layer lacks focus.
		CameraController.GetInstance().SetMenusHasTouch();

		// Without focus there is no event handling and no scrolling.
		if( !HasFocus() ) return;

		int event_val = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (event_val == 1600)
		{
			// The event is cleared before the Settings menu starts, so it is not handled again on
			// the next frame.
			MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuEvent.MENU_NULL_EVENT;

			MenuRoot.Instance().StartMenu("Settings", false);
		}

		// Process our scrolling
		float scrollY = m_ScrollRoot.GetPosition().y;
		// Moves 100 units per second independent of frame rate. At 0.02 s per frame that is 2
		// units per frame.
		scrollY -= Time.deltaTime * 100.0f;
		// scrollY + m_ContentOffset is the Y of the end of the content. Once that passes m_TopY,
		// the roll jumps back to its starting position.
		if( scrollY + m_ContentOffset < MenuLayer.m_TopY ) scrollY = MenuLayer.m_BotY + m_titleHeight * 2.0f;
		m_ScrollRoot.SetPositionY( scrollY );
	}
	
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
