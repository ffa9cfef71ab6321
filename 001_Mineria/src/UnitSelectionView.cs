/*
 * Shows a battle's countdown, alive-unit count and per-unit views on top of an IBattleContext. The
 * constructor clears the shared explosion and ammo pools, builds a grid overlay, locks a high
 * frame rate and registers for GAME updates. The engine's CollectionChanged event feeds deferred
 * adds and removals that keep m_UnitViewMap, keyed by unit id, in step with its army units;
 * GetPoint looks views up there. Each OnUpdate rewrites both labels, and when the countdown runs
 * out the view stops updating and raises BattleEnded once. Disposing undoes the setup and disposes
 * every unit view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mineria;
using Mineria.Data;
using Mineria.Diagnostics;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed class UnitSelectionView : DisposableObject, IUpdatable, IPointLookup
{
    #region 构造函数 + 初始化

    /// <param name="mediator">战场数据</param>
    public UnitSelectionView(IBattleContext mediator, SH.Model.Troop[] defendTroops, GameObject prefab, Material voidFolder, bool isDefender)
    {
        // The explosion map, spawned effects and ammo pool are reached through static members, so
        // they are emptied before this battle's views start using them.
        SH.View.ExplosionView.ClearExplosionMap();
        AmmoEffectSpawner.ClearSpawned();
        SH.View.AmmoEmitter.AmmoPool.ClearPool();
        m_CountDownLabel = prefab.GetChild<UILabel>("SHBattleComponent", "Labels", "CountDownLabel");
        m_AliveUnitCountLabel = prefab.GetChild<UILabel>("SHBattleComponent", "Labels", "AliveUnitCountLabel");
        // Reset so this battle can raise BattleEnded once.
        m_HasNotifyBattleEnd = false;
        m_DefendTroops = defendTroops;
        m_IsDefender = isDefender;
        m_Mediator = mediator;

        // Subscribed before any view exists; from here until _DisposeInternal removes the handler,
        // engine adds and removals reach the view map.
        m_Mediator.Engine.CollectionChanged += this._OnLogicUnitCollectionChanged;
        //GridView
        m_UnitViewMap = new Dictionary<int, SelectableUnit>();
        m_GridGameObject = new GameObject("Grids");
        //奇怪的位移向量偏移
        m_SHGridView = new AlphaOverlay(m_GridGameObject.transform, voidFolder);
        m_SHGridView.SetCellSize(CoordinateConverter.TileSize);
        m_SHGridView.SetMiddleAlpha(0.2f);
        // Moves the overlay 5 units along the dialog's forward vector and back half a tile on x
        // and z; at TileSize 0.15 that is 0.075 on each axis.
        m_SHGridView.GetOverlayObject().transform.localPosition += DialogRoot.GetForwardVector() * 5f - new Vector3(CoordinateConverter.TileSize / 2f, 0, CoordinateConverter.TileSize / 2f);
        m_SHGridView.SetVisible(true);
        // FPSLocked is cleared around the switch to high FPS and set again after it;
        // _DisposeInternal clears it before switching back to low.
        FPSController.FPSLocked = false;
        FPSController.SwitchToHighFPS();
        FPSController.FPSLocked = true;

        UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.GAME);
        // _RefreshCounter compares this budget with elapsed engine time in the same unit and
        // divides the remainder by 1000 to show seconds.
        this.SetResumeReferTime(GameConfig.Current.TrainingMaxTimeInterval);

        // Runs once now so both labels hold values before the first scheduled update.
        OnUpdate(); //初始化
    }

    #endregion

    #region 战斗结束监听

    public void AddBattleEndedListener(Action callback)
    {
        BattleEnded.Register(callback);
    }

    public void RemoveBattleEndedListener(Action callback)
    {
        BattleEnded.Unregister(callback);
    }

    #endregion

    #region (property) ResumeReferTime

    /// <summary>
    /// 获取恢复时间戳.
    /// </summary>
    public long GetResumeReferTime()
    {
        return m_ResumeReferTime;
    }

    /// <summary>
    /// Only affects later _RefreshCounter calls. Once the countdown has ended, the update callback
    /// is already unregistered, so raising the value does not restart it.
    /// </summary>
    public void SetResumeReferTime(long value)
    {
        m_ResumeReferTime = value;
    }

    #endregion

    #region 网格与视图

    public ICollection<SelectableUnit> GetArmies()
    {
        // The dictionary's live value collection, not a copy: views added or removed later show up
        // in it.
        return m_UnitViewMap.Values;
    }

    public bool IsGridVisible()
    {
        return m_SHGridView != null && m_SHGridView.IsVisible();
    }

    public void SetGridVisible(bool toggle)
    {
        if (m_SHGridView != null)
            m_SHGridView.SetVisible(toggle);
    }

    /// <summary>
    /// True when the constructor received no defend troops.
    /// </summary>
    bool _Defending()
    {
        return m_DefendTroops == null;
    }

    #endregion

    #region 战斗引擎基础方法，查询

    public IVectorPair GetPoint(int unitId)
    {
        IVectorPair returnValue = null;

        SelectableUnit _foundValue;
        // Returns null after disposal or for an id with no view; otherwise the SelectableUnit
        // itself serves as the point.
        if (!this.IsDisposed
            && m_UnitViewMap.TryGetValue(unitId, out _foundValue))
        {
            returnValue = _foundValue;
        }

        return returnValue;
    }

    #endregion

    #region 更新战场部件的视图显示
    public void OnUpdate()
    {
        // 倒计时
        _RefreshCounter();

        // 战场兵力数
        _RefreshAliveUnitCount();
    }

    #region 部件视图的添加与移除
    void _OnLogicUnitCollectionChanged(object source, CollectionChangedEventArgs e)
    {
        // Only Add and Remove are handled; any other action, a reset included, leaves the view map
        // as it is.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // The item lists must be List<IUnitState>: otherwise the cast yields null, and
                // copying null throws.
                _AddLogicUnitList(e.NewItems as List<IUnitState>);
                break;
            case NotifyCollectionChangedAction.Remove:
                _RemoveLogicUnitList(e.OldItems as List<IUnitState>);
                break;
        }
    }
    //逻辑部件的添加view,添加到UnitViewMap
    void _AddLogicUnitList(List<IUnitState> unitList)
    {
        // Copies the list before deferring, so changes the engine makes to it after the event do
        // not alter what gets added.
        var units = new List<IUnitState>(unitList);
        UpdateManager.BeginInvoke(() =>
        {
            // The deferred call can run after disposal; this check keeps it from adding views to a
            // torn-down map.
            if (this.IsDisposed)
                return;
            foreach (IUnitState unit in units)
                _AddLogicUnit(unit);
        });
    }

    void _AddLogicUnit(IUnitState unit)
    {
        var armyunit = unit as IArmyUnit;
        // Only army units get a view, and an id already mapped is skipped, so a repeated Add event
        // creates no second view.
        if (armyunit != null && !m_UnitViewMap.ContainsKey(unit.UnitID))
        {
            // Each view is offset 1.5 tiles against the dialog's forward vector (0.225 units at
            // TileSize 0.15) and is told whether this side is the defender.
            m_UnitViewMap.Add(unit.UnitID, new SelectableUnit(armyunit, m_GridGameObject.transform, this, DialogRoot.GetForwardVector() * CoordinateConverter.TileSize * -1.5f, m_IsDefender));//位移向量
            // Units tagged 1 refresh the alive-unit label at once; other units wait for the next
            // update.
            if (unit.UnitTag == 1)
                this._RefreshAliveUnitCount();
        }
    }

    void _RemoveLogicUnitList(List<IUnitState> unitList)
    {
        var units = new List<IUnitState>(unitList);
        // There is no disposal check here: _DisposeInternal clears the map, so a removal that runs
        // later finds no ids and disposes nothing.
        UpdateManager.BeginInvoke(() =>
        {
            foreach (IUnitState unit in units)
            {
                SelectableUnit viewToRemove;
                if (!m_UnitViewMap.TryGetValue(unit.UnitID, out viewToRemove))
                    continue;
                // The view leaves the map before it is disposed, so later lookups do not return
                // it.
                m_UnitViewMap.Remove(unit.UnitID);
                viewToRemove.Dispose();
            }
        });
    }
    #endregion

    #region 显示爆炸图像(加入粒子池)
    public void ShowBlueExplosion(Vector3 position)
    {
        _AddExplosionAt("BuleEx", position);
    }
    //石头装置
    public void ShowStoneExplosion(Vector3 position)
    {
        // Raised two tiles above the given position, 0.3 units at TileSize 0.15; the mediator must
        // also implement IUnitInfoProvider, or the cast throws.
        SH.View.ExplosionView.NotifyExplosion(position + 2f * CoordinateConverter.TileSize *
            Vector3.up,
            ((IUnitInfoProvider) m_Mediator).GetUnitInfo(15),
            SH.View.AmmoEmitter.AmmoPool,
            m_GridGameObject.transform);
    }
    public void ShowBongExplosion(Vector3 position)
    {
        _AddExplosionAt("BongEx", position);
    }
    void _AddExplosionAt(string prefabName, Vector3 position)
    {
        // The effect comes from the shared ammo pool and is parented to the grid object, so the
        // position is local to the grid.
        RecyclableGameObject explosion = RecyclableGameObject.Create(SH.View.AmmoEmitter.AmmoPool, prefabName, m_GridGameObject.transform);
        explosion.transform.localPosition = position;
    }
    #endregion
    #region UI部件更新
    void _RefreshCounter()
    {

        // 计算倒计时
        long elapsed = System.Math.Max(0L, m_Mediator.Engine.GetCurrentTime() - m_Mediator.Engine.GetStartTime());
        // Elapsed engine time is clamped at zero; with a budget of 180000 and 45000 elapsed, the
        // label shows 135 seconds.
        if (elapsed < m_ResumeReferTime)
            m_CountDownLabel.text = TimeFormatter.FormatSeconds((m_ResumeReferTime - elapsed) / 1000f);
        else
        {
            m_CountDownLabel.text = TimeFormatter.FormatSeconds(0f);
            // Unregistering stops further countdown updates; if this branch is reached again, for
            // example through a direct OnUpdate call, _TriggerWhenBattleEnded still notifies only
            // once.
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.GAME);
            _TriggerWhenBattleEnded();
        }
    }
    void _RefreshAliveUnitCount()
    {
        int attackerAliveCount = m_Mediator.GetUnitCount(1);
        // Clamped to 0..MaxUnitsOnBattleField, so the label never shows more than the cap; at the
        // cap the text takes the alert color.
        attackerAliveCount = Math.Max(0, Math.Min(attackerAliveCount, m_Mediator.MaxUnitsOnBattleField));
        m_AliveUnitCountLabel.text = string.Format(StringTable.Get2(1990716280), attackerAliveCount, m_Mediator.MaxUnitsOnBattleField);
        //动态变红
        m_AliveUnitCountLabel.color = attackerAliveCount >= m_Mediator.MaxUnitsOnBattleField ? DialogRoot.GetAlertColor() : Color.white;

        TweenScale tween = m_AliveUnitCountLabel.GetComponent<TweenScale>();
        // A changed count starts the scale tween and stamps the time; after a full second without
        // a change the tween is turned off. On the first call m_LastHitTime is DateTime.MinValue,
        // so an unchanged count of 0 turns the tween off at once.
        if (m_LastAliveUnitCount != attackerAliveCount)
        {
            tween.enabled = true;
            m_LastHitTime = DateTime.Now;
        }
        else if ((DateTime.Now - m_LastHitTime).TotalSeconds >= 1d)
        {
            tween.enabled = false;
        }
        m_LastAliveUnitCount = attackerAliveCount;
    }
    #endregion
    #endregion

    #region 胜负判定

    bool _AllDefendersDefeated()
    {
        // Counts as defeat only when engine group 1 is empty and, when troops were given, none has
        // Amount above zero; a null troop list leaves only the engine test.
        bool flag = m_Mediator.Engine.GetUnits(1).Count == 0;
        if (flag && m_DefendTroops != null)
        {
            foreach (var t in m_DefendTroops)
            {
                if (t.Amount > 0)
                {
                    flag = false;
                    break;
                }
            }
        }
        return flag;
    }

    bool _OnlyTrapsRemain()
    {
        // Starts true, so an empty group 2 also counts as only traps; any army unit that is not a
        // trap makes it false.
        bool flag = true;

        foreach (var unit in m_Mediator.Engine.GetUnits(2).Values)
        {
            var armyUnit = unit as IArmyUnit;
            if (armyUnit != null && !armyUnit.ArmyUnitInfo.IsTrap)
            {
                flag = false;
                break;
            }
        }
        return flag;
    }

    #endregion

    public void RefreshGrid()
    {
        if (m_SHGridView != null)
        {
            // Replaces the overlay's grid with the mediator's attacker grid.
            m_SHGridView.SetGrid(m_Mediator.AttackerGrid);
        }
    }

    protected override void _DisposeInternal()
    {
        // Undoes the constructor's frame-rate setup first.
        FPSController.FPSLocked = false;
        FPSController.SwitchToLowFPS();
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.GAME);
        ReferenceUtil.DestroyAndClear(ref m_SHGridView);
        BattleEnded.Dispose();
        if (m_Mediator != null)
        {
            // Unsubscribing before the views are disposed stops new engine events from queuing
            // more adds; adds already queued still check IsDisposed.
            m_Mediator.Engine.CollectionChanged -= this._OnLogicUnitCollectionChanged;
            m_Mediator = null;
        }
        // Every view is disposed before the map is cleared, which also leaves later deferred
        // removals with nothing to find.
        foreach (SelectableUnit unit in m_UnitViewMap.Values)
            unit.Dispose();
        m_UnitViewMap.Clear();
    }

    #region (field) <<战斗结束>>通知

    void _TriggerWhenBattleEnded() // 避免反复调用战斗结束通知
    {
        if (!m_HasNotifyBattleEnd)
        {
            m_HasNotifyBattleEnd = true;
            BattleEnded.Invoke();
        }
    }

    #endregion

    #region (field) 战场回合制核心对象引用

    /// <summary>
    /// 指向战场引擎，与本引擎所隶属的战场.
    /// </summary>
    IBattleContext m_Mediator;

    /// <summary>
    /// 逻辑部件到视图部件的反映射.
    /// </summary>
    Dictionary<int, SelectableUnit> m_UnitViewMap;

    /// <summary>
    /// 战场网格视图
    /// </summary>
    GameObject m_GridGameObject;
    AlphaOverlay m_SHGridView;

    #endregion

    #region (field) ...

    private bool m_HasNotifyBattleEnd;
    private UILabel m_CountDownLabel;
    /// <summary>
    /// Countdown budget in the engine's time unit; set from TrainingMaxTimeInterval, 180000 by
    /// default.
    /// </summary>
    private long m_ResumeReferTime;

    Mineria.Data.DisposableEvent BattleEnded = new Mineria.Data.DisposableEvent();

    UILabel m_AliveUnitCountLabel;
    /// <summary>
    /// The count shown last; each refresh compares against it to decide whether to restart the
    /// tween.
    /// </summary>
    int m_LastAliveUnitCount;
    DateTime m_LastHitTime;
    SH.Model.Troop[] m_DefendTroops;

    /// <summary>
    /// Passed to every SelectableUnit this view creates.
    /// </summary>
    bool m_IsDefender;

    #endregion
}
