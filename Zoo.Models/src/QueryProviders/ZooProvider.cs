/*
 * Runs LINQ queries over Zoo records. Evaluator.PartialEval first replaces captured values with
 * constants, QueryTranslator then builds SQL, and ZooDA executes it on a connection opened for
 * this call. The translator's IsSingleResult flag decides whether the result is one Zoo or null,
 * or a List<Zoo>.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;

using Zoo.Models;
using Zoo.Models.DataAccess;
using Zoo.Models.QueryProviders.Query;
using Zoo.Models.Logging;

namespace Zoo.Models.QueryProviders
{
    internal class ZooProvider : QueryProvider
    {
        /// <summary>
        /// Execute stores the connection it opens on this shared object on each call and closes it
        /// again in the finally block.
        /// </summary>
        ZooDA _zooDA;
        public ZooProvider(ZooDA ZooDA)
        { _zooDA = ZooDA; }

        public override object Execute(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);
            
            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            string sql = translator.Translate(expression);

            //Execute TSQL
            List<Zoo> al = new List<Zoo>();
            _zooDA.Connection = ZooDA.OpenConnection(_zooDA.ConnectionString);
            // A null connection means the database is unreachable, so the caller receives an empty
            // result instead of an exception.
            if (_zooDA.Connection == null)
            {
                if (translator.IsSingleResult)
                    return null;
                else
                    return al;
            }
            try
            {
                al = _zooDA.QueryAll(sql);
                if (!string.IsNullOrEmpty(_zooDA.LastError)) throw new Exception(_zooDA.LastError);
            }
            catch (Exception ex)
            {
                // The failure reaches the caller, so it is not mistaken for an empty result.
                ZooModelsLogger.LogError(_ts, "Error during .QueryAll(). " + sql, ex);
                throw;
            }
            finally
            {
                // This runs on every exit from the try, so the connection is closed even after the
                // catch block rethrows.
                ZooDA.CloseConnection(_zooDA.Connection);
            }

            if (translator.IsSingleResult)
            {
                // For example, three rows return the first Zoo, and no rows return null.
                if (al.Count >= 1)
                    return al[0]; //First
                else
                    return null;
            }
            else
                return al;
        }

        /// <summary>
        /// Returns the SQL Execute would run, without any database access.
        /// </summary>
        public override string GetQueryText(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);

            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            return translator.Translate(expression);
        }

        private static TraceSwitch _ts = new TraceSwitch(typeof(ZooProvider).Name, "Zoo provider used to load data.");
    }
}
