/*
 * Shows one recipe from MenuLayerHUDCrafting's list in a RecipeCard. In Process, it slides and
 * fades the row according to that layer's hide ratio for this index.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;
using Jet;
using System.Xml;


using System.Collections.Generic;

public class MenuOptionRecipeCard : MenuOption
{
    SVGEntity m_Root;
    /// <summary>
    /// Stays -1 until Refresh runs, and Process does nothing while it is negative.
    /// </summary>
    int m_Index = -1;
    public RecipeCard m_RecipeCard = new RecipeCard();


    public MenuOptionRecipeCard()
    {
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        string name = element.GetAttribute("name");

        m_Root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

        m_RecipeCard.SetMenuData(m_Root);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);
        m_Index = index;


        List<CraftingData> recipes = MenuLayerHUDCrafting.GetRecipes();
        if (index < recipes.Count)
        {
            m_RecipeCard.SetRecipe( recipes[index]);
        }

     
    }

    public override void Process()
    {
        base.Process();
        

        if (m_Index >= 0 && m_Root != null)
        {
            m_Root.SetOpacity(1.0f - MenuLayerHUDCrafting.GetItemHideRatio(m_Index));
            // A hide ratio of 0 leaves the row at -339.5 and fully opaque; a ratio of 1 moves it
            // to 578 at opacity 0.
            m_Root.SetPositionX(Mathf.Lerp(-339.5f,578.0f, MenuLayerHUDCrafting.GetItemHideRatio(m_Index)));
        }

        
    }
}
