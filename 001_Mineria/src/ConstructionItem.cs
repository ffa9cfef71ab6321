/*
 * Drives one reusable entry of a construction list, built from the same StringTable prefab in one
 * of three modes. The modes are a builder cell from a RecordRange, a running construction with
 * begin and complete times, or, when the construction is null, a clickable add slot. Each
 * constructor sets the icon prefab, the collider and the time label. For the first two modes it
 * then calls ExpireCheck, which rewrites the label on every call and reports whether the entry is
 * still live. CompareTo sorts entries by completion time, and HideTimeLabel re-runs ExpireCheck so
 * the label follows the flag at once.
 */
using System;
using Mineria;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// 左侧显示的一个构造项.
/// </summary>
public sealed class ConstructionItem : UIControl, IComparable<ConstructionItem>
{
    /// <summary>
    /// Null for builder cells and add slots; ExpireCheck takes the countdown branch only when this
    /// is set.
    /// </summary>
    UnitData m_Construction;
    DateTime m_BeginTime;
    DateTime m_CompleteTime;
    UILabel m_TimeLabel;
    /// <summary>
    /// Set only by the builder-cell constructor; its Type picks the icon and which main-city pair
    /// ExpireCheck shows.
    /// </summary>
    RecordRange m_CellData;

    /// <summary>
    /// 可复用构造项
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="cellData"></param>
    public ConstructionItem(GameObject parent, RecordRange cellData)
        : base(StringTable.Get2(1990712639), parent)
    {
        m_CellData = cellData;
        m_TimeLabel = UIObject.GetChild<UILabel>("TimeLabel");
        m_TimeLabel.gameObject.SetActive(true);

        // Only MainCity and Academy get an icon prefab; any other type clears it, and ExpireCheck
        // then leaves the label text untouched and returns false.
        switch (m_CellData.Type)
        {
            case ConstructionCategory.MainCity:
                UIObject.GetComponent<UIPrefabLoader>().Prefab = "Prefabs/Common/TaskIcon";
                break;
            case ConstructionCategory.Academy:
                UIObject.GetComponent<UIPrefabLoader>().Prefab = "Prefabs/Common/TaskIconAcademy";
                break;
            default:
                UIObject.GetComponent<UIPrefabLoader>().Prefab = null;
                break;
        }

        (UIObject.GetComponent<BoxCollider>()).enabled = false;
        ExpireCheck();
    }

    public ConstructionItem(GameObject parent, UnitData construction, DateTime beginTime, DateTime compleTime)
        : base(StringTable.Get2(1990712639), parent)
    {
        m_Construction = construction;
        m_BeginTime = beginTime;
        m_CompleteTime = compleTime;
        m_TimeLabel = UIObject.GetChild<UILabel>("TimeLabel");

        // A null construction turns the item into a clickable add slot: no icon, the TaskIconAdd
        // sprite, collider on, label hidden, and ExpireCheck is not run.
        if (m_Construction != null)
        {
            UIObject.GetComponent<UIPrefabLoader>().Prefab = m_Construction.DescriptionKey;
            (UIObject.GetComponent<BoxCollider>()).enabled = false;
            m_TimeLabel.gameObject.SetActive(true);
            ExpireCheck();
        }
        else
        {
            UIObject.GetComponent<UIPrefabLoader>().Prefab = null;

            UIObject.GetChild<UISprite>("CatSprite").spriteName = "TaskIconAdd";
            (UIObject.GetComponent<BoxCollider>()).enabled = true;
            m_TimeLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When true, ExpireCheck activates the time label and writes the countdown; when false, it
    /// deactivates the label and skips the text.
    /// </summary>
    bool m_HideTimeLabel = true;

    public bool HideTimeLabel()
    { 
        return m_HideTimeLabel; 
    }

    /// <summary>
    /// Stores the flag and calls ExpireCheck right away, so the label's visibility changes without
    /// waiting for another check.
    /// </summary>
    public void HideTimeLabel(bool hide)
    {
        m_HideTimeLabel = hide;
        ExpireCheck();
    }

    /// <summary>
    /// 实现IComparable中的比较函数.
    /// 返回值为: -1 当前小于参数,0 相等,1 大于参数
    /// </summary>
    /// <param name="other">主城内部建筑构造</param>
    /// <returns></returns>
    public int CompareTo(ConstructionItem other)
    {
        // Orders by completion time only, earliest first. Builder cells keep default(DateTime) and
        // so sort before any running construction.
        int returnValue = 0;
        if (m_CompleteTime > other.m_CompleteTime)
            returnValue = 1;
        if (m_CompleteTime < other.m_CompleteTime)
            returnValue = -1;
        
        return returnValue;
    }

    /// <summary>
    /// 判断主城任务是否未过期。
    /// 返回值： true 未过期 false 过期
    /// </summary>
    /// <returns></returns>
    public bool ExpireCheck()
    {
        // Counts down to m_CompleteTime and returns true while that time is still ahead of
        // DateTime.Now. Builder cells return true only for MainCity and Academy.
        bool returnValue = false;

        if (m_Construction != null)
        {
            // A completion time equal to now still counts as live; once it has passed, the label
            // is left as it was and false is returned.
            if (m_CompleteTime >= DateTime.Now)
            {
                m_TimeLabel.gameObject.SetActive(m_HideTimeLabel);
                if (m_HideTimeLabel)
                {
                    // Seconds left are truncated to an int, so the alert fires only when a check
                    // lands while 60 up to just under 61 seconds remain: 60.9 gives 60 and shows
                    // it, 59.9 gives 59 and does not.
                    int leftTimeLabelDisplay = (int) (m_CompleteTime - DateTime.Now).TotalSeconds;
                    if (60 == leftTimeLabelDisplay)
                    {
                        MessageBox.Show(TimeFormatter.FormatLocalized("UI_ConstructionFinishedAlert", new object[] { m_Construction.Name }));
                    }

                    m_TimeLabel.text = TimeFormatter.FormatDurationStyled(m_CompleteTime - ServerClock.Now(), TimeFormatter.TimeFormatStyle.ms);
                }

                returnValue = true;
            }
        }
        else if (m_CellData != null)
        {
            switch (m_CellData.Type)
            {
                case ConstructionCategory.MainCity:
                    // Fills UI_BuilderOccupationRatio with the main city's available and total
                    // builder counts; with 2 of 3 builders free, the values passed are 2 and 3.
                    m_TimeLabel.text = string.Format(
                        Localization.Get("UI_BuilderOccupationRatio"), Player.Current.MainCity.AvailableBuilderCount,
                        Player.Current.MainCity.BuilderCount);
                    returnValue = true;
                    break;
                case ConstructionCategory.Academy:
                    // Academy cells show the sage pair from the same main city through the same
                    // format.
                    m_TimeLabel.text = string.Format(
                        Localization.Get("UI_BuilderOccupationRatio"), Player.Current.MainCity.AvailableSageCount,
                        Player.Current.MainCity.SageCount);
                    returnValue = true;
                    break;
            }
        }
        return returnValue;
    }
}
