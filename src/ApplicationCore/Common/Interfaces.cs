/*
 * BaseDBContext copies an IDBFunctions list into Functions and runs each IDBSeeder's Initialize
 * when the model is built.
 */
using ApplicationCore.Common.Data;
using Microsoft.EntityFrameworkCore;

namespace ApplicationCore.Common.Interfaces
{
    public interface IDBFunctions
    {
        List<DBFunction> list { get; }
    }

    public interface IDBSeeder
    {
        void Initialize(ModelBuilder builder);
    }
}
