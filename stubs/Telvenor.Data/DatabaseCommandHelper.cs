// Stand-in for the outside Telvenor data framework: writes parameterised insert, update and delete
// SQL for an entity, and maps a type to its table.
using System.Reflection;
using Telvenor.Model.General;

namespace Telvenor.Data
{
    public static class DatabaseCommandHelper
    {
        /// <summary>Insert of every column but Id; parameters are named @ + property.</summary>
        public static string TakeInsertCommand(this IModelCoreBase entity)
        {
            var columns = Columns(entity.GetType()).Where(x => x != "Id").ToList();
            return $"INSERT INTO {TableName(entity.GetType())} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(x => "@" + x))})";
        }

        /// <summary>Update of the row with the entity's Id; the insert stamp stays as it was.</summary>
        public static string TakeUpdateCommand(this IModelCoreBase entity)
        {
            var columns = Columns(entity.GetType()).Where(x => x != "Id" && x != nameof(IModelCoreBase.EkleyenKullanici) && x != nameof(IModelCoreBase.EklemeTarihi));
            return $"UPDATE {TableName(entity.GetType())} SET {string.Join(", ", columns.Select(x => x + " = @" + x))} WHERE Id = @Id";
        }

        public static string TakeDeleteCommand(this IModelCoreBase entity) => $"DELETE FROM {TableName(entity.GetType())} WHERE Id = @Id";

        /// <summary>Tbl + the name of the type, or of the entity type it derives from.</summary>
        internal static string TableName(Type type)
        {
            while (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
                type = type.BaseType;
            return "Tbl" + type.Name;
        }

        /// <summary>The column properties: value types and strings that can be written.</summary>
        internal static IEnumerable<PropertyInfo> ColumnProperties(Type type) => type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0
                        && (x.PropertyType.IsValueType || x.PropertyType == typeof(string)));

        static IEnumerable<string> Columns(Type type) => ColumnProperties(type).Select(x => x.Name);
    }
}
