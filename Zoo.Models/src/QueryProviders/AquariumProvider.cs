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
    internal class AquariumProvider : QueryProvider
    {
        /// <summary>
        /// The connection opened in Execute is stored here on every call, so the finally block
        /// closes exactly the connection it opened.
        /// </summary>
        AquariumDA _aquariumDA;
        public AquariumProvider(AquariumDA AquariumDA)
        { _aquariumDA = AquariumDA; }

        public override object Execute(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);
            
            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            string sql = translator.Translate(expression);

            //Execute TSQL
            List<Aquarium> al = new List<Aquarium>();
            _aquariumDA.Connection = AquariumDA.OpenConnection(_aquariumDA.ConnectionString);
            // When no connection can be opened, the unreachable database is reported as an empty
            // result of the expected shape rather than as an exception.
            if (_aquariumDA.Connection == null)
            {
                if (translator.IsSingleResult)
                    return null;
                else
                    return al;
            }
            try
            {
                al = _aquariumDA.QueryAll(sql);
                if (!string.IsNullOrEmpty(_aquariumDA.LastError)) throw new Exception(_aquariumDA.LastError);
            }
            catch (Exception ex)
            {
                // The failure reaches the caller, so it is not mistaken for an empty result.
                ZooModelsLogger.LogError(_ts, "Error during .QueryAll(). " + sql, ex);
                throw;
            }
            finally
            {
                // This closes the connection on both the normal path and the rethrow from the
                // catch.
                AquariumDA.CloseConnection(_aquariumDA.Connection);
            }

            if (translator.IsSingleResult)
            {
                // For example, two rows for a single-result query give the first Aquarium, and no
                // rows give null.
                if (al.Count >= 1)
                    return al[0]; //First
                else
                    return null;
            }
            else
                return al;
        }

        /// <summary>
        /// Gives the SQL text without touching the database.
        /// </summary>
        public override string GetQueryText(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);

            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            return translator.Translate(expression);
        }

        private static TraceSwitch _ts = new TraceSwitch(typeof(AquariumProvider).Name, "Aquarium provider used to load data.");
    }
}
