// Stand-in for the Innofactor.EfCoreJsonValueConverter package (not served here): the [JsonField]
// attribute and the model-builder step that stores each such property as one JSON text column,
// written over Newtonsoft.Json.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;

namespace Innofactor.EfCoreJsonValueConverter
{
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonFieldAttribute : Attribute
    {
    }

    public static class JsonFieldExtensions
    {
        /// <summary>
        /// Maps every [JsonField] property of the model's entities to a JSON column, compared by
        /// content so that changes made inside a list or object are saved too.
        /// </summary>
        public static ModelBuilder AddJsonFields(this ModelBuilder modelBuilder)
        {
            var configure = typeof(JsonFieldExtensions).GetMethod(nameof(Configure), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
            {
                if (entityType.ClrType == null) continue;
                foreach (var property in entityType.ClrType.GetProperties().Where(p => p.GetCustomAttribute<JsonFieldAttribute>() != null))
                    configure.MakeGenericMethod(property.PropertyType).Invoke(null, new object[] { modelBuilder, entityType.ClrType, property.Name });
            }
            return modelBuilder;
        }

        private static void Configure<T>(ModelBuilder modelBuilder, Type entity, string name)
        {
            modelBuilder.Entity(entity).Property<T>(name)
                .HasConversion(new ValueConverter<T, string>(v => JsonConvert.SerializeObject(v), v => JsonConvert.DeserializeObject<T>(v)),
                    new ValueComparer<T>(
                        (a, b) => JsonConvert.SerializeObject(a) == JsonConvert.SerializeObject(b),
                        v => JsonConvert.SerializeObject(v).GetHashCode(),
                        v => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(v))))
                .HasColumnType("longtext");
        }
    }
}
