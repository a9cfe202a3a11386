/*
 * Supplies the SQL functions for the database as a list; its one entry, nextval, drops any
 * existing function of that name before creating it, so running the script again does not fail on
 * an existing function.
 */
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Interfaces;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WelreRix.Persistance
{
    public class DBFunctions : IDBFunctions
    {
        /// <summary>
        /// Explicit interface property; each read builds a new list.
        /// </summary>
        List<DBFunction> IDBFunctions.list => new()
        {
            new DBFunction()
            {
                Name = "nextval",
                Function =FormattableStringFactory.Create(
                @"DROP FUNCTION IF EXISTS `nextval`;
                CREATE FUNCTION `nextval`(_title VARCHAR(50)) RETURNS BIGINT DETERMINISTIC BEGIN
                UPDATE
                    sequence_data
                SET current = @current :=
                IF(
                    current + increment > end,
                    start,
                    current + increment
                ) 
                WHERE
                    title = _title;
                RETURN @current;
                END;")
            },
        };
    }
}
