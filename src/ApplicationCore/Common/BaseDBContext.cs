using System.Reflection;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Interfaces;
using Innofactor.EfCoreJsonValueConverter;
using Microsoft.EntityFrameworkCore;

namespace ApplicationCore.Common
{
    /// <summary>
    /// A context that carries its database functions and seeds: the seeds run when the model is
    /// built, the functions are created by CreateDbFunctions once the schema exists, and every
    /// [JsonField] property is stored as one JSON column.
    /// </summary>
    public abstract class BaseDBContext : DbContext
    {
        private readonly List<IDBSeeder> _seeds = new();

        public List<DBFunction> Functions { get; } = new();

        protected BaseDBContext(DbContextOptions options) : base(options)
        {
        }

        protected void AddDbFunctions<T>() where T : IDBFunctions, new()
        {
            Functions.AddRange(((IDBFunctions)new T()).list);
        }

        protected void AddSeed<T>() where T : IDBSeeder, new()
        {
            _seeds.Add(new T());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            modelBuilder.AddJsonFields();
            foreach (var seed in _seeds)
                seed.Initialize(modelBuilder);
        }
    }
}
