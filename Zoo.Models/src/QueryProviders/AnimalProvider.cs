/*
 * Runs LINQ queries over Animal records. The expression is first reduced by Evaluator.PartialEval
 * and then turned into SQL by QueryTranslator, and AnimalDA runs that SQL on a connection opened
 * for this call. The translator's IsSingleResult flag decides every return: one Animal or null, or
 * a List<Animal>.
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
    internal class AnimalProvider : QueryProvider
    {
        /// <summary>
        /// Execute stores each connection it opens on this shared object and later closes that same
        /// connection.
        /// </summary>
        AnimalDA _animalDA;
        public AnimalProvider(AnimalDA AnimalDA)
        { _animalDA = AnimalDA; }

        public override object Execute(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);
            
            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            string sql = translator.Translate(expression);

            //Execute TSQL
            List<Animal> al = new List<Animal>();
            _animalDA.Connection = AnimalDA.OpenConnection(_animalDA.ConnectionString);
            // A null connection means the database could not be reached, so the caller gets null
            // or an empty list instead of an exception.
            if (_animalDA.Connection == null)
            {
                if (translator.IsSingleResult)
                    return null;
                else
                    return al;
            }
            try
            {
                al = _animalDA.QueryAll(sql);
                if (!string.IsNullOrEmpty(_animalDA.LastError)) throw new Exception(_animalDA.LastError);
            }
            catch (Exception ex)
            {
                // The failure reaches the caller, so it is not mistaken for an empty result.
                ZooModelsLogger.LogError(_ts, "Error during .QueryAll(). " + sql, ex);
                throw;
            }
            finally
            {
                // This runs on every exit from the try, including the rethrow in the catch block.
                AnimalDA.CloseConnection(_animalDA.Connection);
            }

            if (translator.IsSingleResult)
            {
                // For example, three matching rows return only the first Animal, and zero rows
                // return null.
                if (al.Count >= 1)
                    return al[0]; //First
                else
                    return null;
            }
            else
                return al;
        }

        /// <summary>
        /// Builds the same SQL that Execute would run, without opening a connection.
        /// </summary>
        public override string GetQueryText(Expression expression)
        {
            //First partially evaluate expression (i.e. create constants where possible)
            expression = Evaluator.PartialEval(expression);

            //Then translate expression into TSQL
            QueryTranslator translator = new QueryTranslator();
            return translator.Translate(expression);
        }

        private static TraceSwitch _ts = new TraceSwitch(typeof(AnimalProvider).Name, "Animal provider used to load data.");
    }
}
