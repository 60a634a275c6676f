/*
 * Runs LINQ queries over Mammal records. The expression is first partially evaluated by
 * Evaluator.PartialEval, then translated into SQL by QueryTranslator, and MammalDA runs that SQL
 * on a connection opened for this call. IsSingleResult decides whether each return gives one
 * Mammal or null, or a List<Mammal>.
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
    internal class MammalProvider : QueryProvider
    {
        /// <summary>
        /// Each Execute call overwrites the Connection on this shared object with the one it opens,
        /// and then closes it.
        /// </summary>
        MammalDA _mammalDA;
        public MammalProvider(MammalDA MammalDA)
        { _mammalDA = MammalDA; }

        public override object Execute(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);
            
            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            string sql = translator.Translate(expression);

            //Execute TSQL
            List<Mammal> al = new List<Mammal>();
            _mammalDA.Connection = MammalDA.OpenConnection(_mammalDA.ConnectionString);
            // If the database cannot be reached, the caller gets null or an empty list of the
            // expected shape instead of an exception.
            if (_mammalDA.Connection == null)
            {
                if (translator.IsSingleResult)
                    return null;
                else
                    return al;
            }
            try
            {
                al = _mammalDA.QueryAll(sql);
                if (!string.IsNullOrEmpty(_mammalDA.LastError)) throw new Exception(_mammalDA.LastError);
            }
            catch (Exception ex)
            {
                // The failure reaches the caller, so it is not mistaken for an empty result.
                ZooModelsLogger.LogError(_ts, "Error during .QueryAll(). " + sql, ex);
                throw;
            }
            finally
            {
                // This closes the connection after both successful and failed queries, including
                // the catch block's rethrow.
                MammalDA.CloseConnection(_mammalDA.Connection);
            }

            if (translator.IsSingleResult)
            {
                // For example, five rows return the first Mammal, and zero rows return null.
                if (al.Count >= 1)
                    return al[0]; //First
                else
                    return null;
            }
            else
                return al;
        }

        /// <summary>
        /// Translates the query into SQL only; no connection is opened.
        /// </summary>
        public override string GetQueryText(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);

            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            return translator.Translate(expression);
        }

        private static TraceSwitch _ts = new TraceSwitch(typeof(MammalProvider).Name, "Mammal provider used to load data.");
    }
}
