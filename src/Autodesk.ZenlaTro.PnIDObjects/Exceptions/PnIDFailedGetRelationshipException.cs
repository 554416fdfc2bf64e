/*
 * Item error that records the table name and data links status of a failed relationship lookup.
 * Its message is the base Invalid item text.
 */
namespace Autodesk.ZenlaTro.Exceptions;

public class PnIDFailedGetRelationshipException : PnIDItemException
{

    private string mTableName;

    private _EPpDataLinksStatus mErrorStatus;

    public string TableName => mTableName;

    public _EPpDataLinksStatus ErrorStatus => mErrorStatus;

    public PnIDFailedGetRelationshipException(int itemId, string tableName, _EPpDataLinksStatus errorStatus)
        : base(itemId)
    {
        mTableName = tableName;
        mErrorStatus = errorStatus;
    }
}
