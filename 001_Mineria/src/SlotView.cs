/*
 * Wraps one GameObject and, on each call, returns it, its own UILabel, or its child UISprite named
 * Sprite.
 */
using UnityEngine;

public sealed class SlotView
{
    GameObject m_Target;

    public SlotView(GameObject target)
    {
        m_Target = target;
    }

    public GameObject Root()
    {
        return m_Target;
    }

    public UILabel Label()
    {
        return m_Target.GetComponent<UILabel>();
    }

    public UISprite Sprite()
    {
        return m_Target.GetChild<UISprite>("Sprite");
    }
}
