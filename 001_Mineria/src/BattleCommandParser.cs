/*
 * Builds ArmyData commands and turns their JSON back into army units. Unit types below 1000 are
 * base types and types of 1000 and above are extended; the static helpers convert between the two
 * ranges. Create parses the JSON and, for kind 2 only, fetches a unit record (base) or a unit cell
 * (extended) from the battle context, clones its render data and builds an ArmyUnit tied to that
 * context. Any other kind, or JSON that parses to null, makes Create return null.
 */
using Mineria.Data;
using Mineria.Network;
using Mineria.Utils;

using SH.Model;

using fastJSON;

public sealed class BattleCommandParser : IUnitFactory
{
    private IBattleContext _endpoint;

    public BattleCommandParser(IBattleContext endpoint)
    {
        _endpoint = endpoint;
    }

    public static bool IsBaseUnitType(int unitType)
    {
        return unitType < 1000;
    }

    public static bool IsBaseUnitType(IArmyUnit character)
    {
        return character != null ? IsBaseUnitType(character.UnitType) : false;
    }

    /// <summary>
    /// Repeat calls do nothing more: 5 becomes 1005, and 1005 stays 1005.
    /// </summary>
    public static int ToExtendedUnitType(int unitType)
    {
        return unitType >= 1000 ? unitType : (unitType + 1000);
    }

    /// <summary>
    /// The inverse mapping: 1005 becomes 5, and 5 stays 5.
    /// </summary>
    public static int ToBaseUnitType(int unitType)
    {
        return unitType < 1000 ? unitType : (unitType - 1000);
    }

    /// <summary>
    /// The type is kept as given, so a base type takes the record path in Create. Only that path
    /// uses the extended flag and the target; the cell path passes false and null.
    /// </summary>
    public static ArmyData CreateTroopCommand(int type, int level, int tag, int x, int y, bool extended, LootRecord target)
    {
        return new ArmyData
        {
            kind = 2,
            type = type,
            level = level,
            amount = 1,
            tag = tag,
            x = x,
            y = y,
            isActive = extended,
            commander = target
        };
    }

    /// <summary>
    /// This overload always stores the extended form (3 becomes 1003), so Create builds these units
    /// from a unit cell.
    /// </summary>
    public static ArmyData CreateTroopCommand(int type, int level, int amount, int tag, int x, int y)
    {
        var result = new ArmyData();
        result.kind = 2;
        result.type = ToExtendedUnitType(type);
        result.level = level;
        result.amount = amount;
        result.tag = tag;
        result.x = x;
        result.y = y;

        return result;
    }

    public static ArmyData CreateSelectionCommand(int x, int y)
    {
        var result = new ArmyData();
        result.x = x;
        result.y = y;

        return result;
    }

    public static ArmyData CreateIndexCommand(int index)
    {
        var result = new ArmyData();
        result.kind = 1;
        result.unitId = index;

        return result;
    }

    public static ArmyData CreateTroopsCommand(Troop[] troops)
    {
        var result = new ArmyData();
        result.kind = 3;
        result.troops = troops;

        return result;
    }

    public IUnitState Create(int id, string json)
    {
        ArmyData transform;
        GridCell central;
        RecordRange data;
        IUnitState unit = null;

        transform = JSON.FromJson<ArmyData>(json);

        if (transform != null && transform.kind == 2)
        {
            if (IsBaseUnitType(transform.type))
            {
                data = _endpoint.GetUnitRecord(transform.type, transform.level, transform.tag);
                // The render data is cloned first so that the ViewScale write lands on the copy
                // whenever a clone is made.
                ArmyRenderData renderData = ReferenceUtil.CloneIfCloneable(data.RenderData);
                renderData.ViewScale = data.ViewScale;
                unit = new ArmyUnit(id, transform.tag, transform.type, transform.level, transform.amount, renderData, data.Character, transform.x, transform.y, data.Command, transform.isActive, transform.commander, _endpoint);
            }
            else
            {
                central = _endpoint.GetUnitCell(ToBaseUnitType(transform.type), transform.level, transform.tag);

                // The JSON level is replaced by the cell's PositionMin, and the unit is built with
                // that value.
                transform.level = central.PositionMin;

                ArmyRenderData renderData = ReferenceUtil.CloneIfCloneable(central.RenderData);
                renderData.ViewScale = central.ViewScale;
                unit = new ArmyUnit(id, transform.tag, transform.type, transform.level, transform.amount, renderData, central.VillageCharacterData, transform.x, transform.y, central.Command, false, null, _endpoint);
            }
        }

        return unit;
    }
}
