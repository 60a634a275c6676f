/*
 * Runs LINQ queries over Fish records. Evaluator.PartialEval turns captured values into constants,
 * QueryTranslator builds SQL from the result, and FishDA executes it on a connection opened for
 * this call. The translator's IsSingleResult flag makes every return either one Fish or null,
 * or a List<Fish>.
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
    internal class FishProvider : QueryProvider
    {
        /// <summary>
        /// Execute assigns a newly opened connection to this shared object on each call and closes
        /// it in its finally block.
        /// </summary>
        FishDA _fishDA;
        public FishProvider(FishDA FishDA)
        { _fishDA = FishDA; }

        public override object Execute(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);
            
            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            string sql = translator.Translate(expression);

            //Execute TSQL
            List<Fish> al = new List<Fish>();
            _fishDA.Connection = FishDA.OpenConnection(_fishDA.ConnectionString);
            // A null connection stands for an unreachable database, and the caller receives null
            // or an empty list.
            if (_fishDA.Connection == null)
            {
                if (translator.IsSingleResult)
                    return null;
                else
                    return al;
            }
            try
            {
                al = _fishDA.QueryAll(sql);
                if (!string.IsNullOrEmpty(_fishDA.LastError)) throw new Exception(_fishDA.LastError);
            }
            catch (Exception ex)
            {
                // The failure reaches the caller, so it is not mistaken for an empty result.
                ZooModelsLogger.LogError(_ts, "Error during .QueryAll(). " + sql, ex);
                throw;
            }
            finally
            {
                // This runs even when the catch block rethrows, so the connection is always
                // closed after QueryAll is attempted.
                FishDA.CloseConnection(_fishDA.Connection);
            }

            if (translator.IsSingleResult)
            {
                // For example, four rows yield the first Fish only, and zero rows yield null.
                if (al.Count >= 1)
                    return al[0]; //First
                else
                    return null;
            }
            else
                return al;
        }

        /// <summary>
        /// Produces the same SQL Execute would run, with no connection opened.
        /// </summary>
        public override string GetQueryText(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);

            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            return translator.Translate(expression);
        }

        private static TraceSwitch _ts = new TraceSwitch(typeof(FishProvider).Name, "Fish provider used to load data.");
    }
}
