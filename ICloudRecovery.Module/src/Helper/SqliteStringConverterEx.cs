/*
 * Overrides OrmLite's SQLite string converter so maximum-length string columns are declared as
 * TEXT.
 */
using ServiceStack.OrmLite.Sqlite.Converters;

namespace ICloudRecovery.Module.Helper;
public class SqliteStringConverterEx:SqliteStringConverter
{
    public override string MaxColumnDefinition
    {
        get
        {
            return "TEXT";
        }
    }
}
