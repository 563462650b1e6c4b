/*
 * Shows one inbox message per list cell. MenuOptionInboxCard finds the card's nodes through
 * InboxCard, and on Refresh passes it the message at the cell's index from MenuLayerHUDInbox.
 * InboxCard sets the title, body, button label and icon according to whether the message holds a
 * random gift.
 */
using UnityEngine;
using System.Xml;
using Jet.Menus;
using Jet.SVG;

internal class InboxCard
{
    // GameObjects
    SVGEntity m_Root = null;
    SVGImage m_Icon = null;
    SVGText m_Title = null;
    SVGText m_Body = null;
    SVGEntity m_ClaimButton = null;
    SVGText m_ClaimText;

    // Data
    FacebookMessage m_FBMessage = null;

    public InboxCard()
    {
    }

    public void SetMenuData(SVGEntity root)
    {
        m_Root = root;
        m_Icon = root.Find<SVGImage>("Message_Icon");
        m_Title = root.Find<SVGText>("Message_Title");
        m_Body = root.Find<SVGText>("Message_Body");
        m_ClaimButton = root.Find<SVGEntity>("Claim_Null");
        m_ClaimText = root.Find<SVGText>("Claim");
    }

    public void SetMessageData(FacebookMessage message)
    {
        m_FBMessage = message;

        m_Body.SetTextTag(m_FBMessage.m_Message);
        m_ClaimButton.SetVisible(true);
        // A message without a random gift is a request, labelled Send and titled with the Request
        // phrase, while one with a gift is labelled Claim and titled with the Gift phrase; the
        // sender fills that phrase's placeholder.
        m_ClaimText.SetTextTag(m_FBMessage.ContainsRandomGift() == false ? "Send" : "Claim");

        string action = m_FBMessage.ContainsRandomGift() == false ? "Request" : "Gift";
        action=Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(action);
        m_Title.SetText(string.Format(action, m_FBMessage.m_From));

        m_Icon.SetTexture("HUD_Icon_Message.png");
    }
}

public class MenuOptionInboxCard : MenuOption
{
    private InboxCard m_Item = new InboxCard();

    public MenuOptionInboxCard()
    {
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        m_Item.SetMenuData(m_SVGEntity);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        // Get ALL request data and extract the individual pieces for this cell
        var data=MenuLayerHUDInbox.GetMessages();
        // An index past the message count leaves the card as it was.
        if(index<data.Count)
        {
            m_Item.SetMessageData(data[index]);
        }
    }
}
