/*
 * Builds repositories by model name and creates a SQL Server database in two phases. The first
 * phase works on MASTER: it optionally drops an existing database of that name, creates it when
 * absent and sets it to multi-user. The second phase connects with the caller's own connection
 * string and runs the Zoo.Models.sql script batch by batch. Each phase logs its failure and
 * returns false, and a failure in the first phase skips the second.
 */
namespace Zoo.Models
{
    using System.Data.SqlClient;
    using System.IO;
    using System.Text.RegularExpressions;
    using global::Zoo.Models.Logging;
    using global::Zoo.Models.Repositories;

    /// <summary>
    /// Same as <see cref="ZooModelsFactory"/> but used only when you always want SQL Server for all the Repositories.
    /// </summary>
    public static class ZooModelsSQLServerFactory
    {
        /// <summary>
        /// Only the typed repositories receive ConnectionString; "zoobase" and unknown names get a
        /// parameterless ZooBaseRepository, and unknown names also get LastError set.
        /// </summary>
        public static ZooBaseRepository GetRepository(string ModelName, string ConnectionString = "")
        {
            ZooBaseRepository result = null;

            switch (ModelName.ToLower())
            {
                case "zoobase":
                    result = new ZooBaseRepository();
                    break;
                case "zoo":
                    result = new ZooRepository(ConnectionString);
                    break;
                case "aquarium":
                    result = new AquariumRepository(ConnectionString);
                    break;
                case "animal":
                    result = new AnimalRepository(ConnectionString);
                    break;
                case "fish":
                    result = new FishRepository(ConnectionString);
                    break;
                case "mammal":
                    result = new MammalRepository(ConnectionString);
                    break;
                default:
                    result = new ZooBaseRepository();
                    result.LastError = string.Format("Unable to create '{0}Repository', ensure the type exists and is spelled correctly.", ModelName);
                    break;
            }

            return result;
        }

        public static bool CreateNewDatabase(string DatabaseName, string ConnectionString, bool DropExistingDatabase = false)
        {
            // Brackets make the name a single identifier for the DDL, and any ']' is doubled, so
            // a]b becomes [a]]b]; a null name gives [].
            string QuotedDatabaseName = "[" + DatabaseName?.Replace("]", "]]") + "]";

            // The database is made on MASTER unless it exists; an existing one is dropped first only when DropExistingDatabase is set.
            {
                // Same server and credentials, but the catalog is switched to MASTER because the
                // target database may not exist yet and must not be in use while it is dropped.
                string UseMaster = new SqlConnectionStringBuilder(ConnectionString) { InitialCatalog = "MASTER" }.ConnectionString;

                using (SqlConnection conn = new SqlConnection(UseMaster))
                {
                    // DB_ID and sys.databases use the @DatabaseName parameter, but ALTER and DROP
                    // cannot take a parameter as the database name, so the quoted name is placed
                    // in the text. Async statistics jobs are killed and SINGLE_USER WITH ROLLBACK
                    // IMMEDIATE disconnects other sessions so that DROP DATABASE can run.
                    string DropDatabaseScript = $@"
				DECLARE @dbId int
				DECLARE @isStatAsyncOn bit
				DECLARE @jobId int
				DECLARE @sqlString nvarchar(500)
				
				IF DB_ID(@DatabaseName) IS NOT NULL
				BEGIN
					SELECT @dbId = database_id,
						   @isStatAsyncOn = is_auto_update_stats_async_on
					FROM sys.databases
					WHERE name = @DatabaseName

					IF @isStatAsyncOn = 1
					BEGIN
						ALTER DATABASE {QuotedDatabaseName} SET  AUTO_UPDATE_STATISTICS_ASYNC OFF

						-- kill running jobs
						DECLARE jobsCursor CURSOR FOR
						SELECT job_id
						FROM sys.dm_exec_background_job_queue
						WHERE database_id = @dbId

						OPEN jobsCursor

						FETCH NEXT FROM jobsCursor INTO @jobId
						WHILE @@FETCH_STATUS = 0
						BEGIN
							set @sqlString = 'KILL STATS JOB ' + STR(@jobId)
							EXECUTE sp_executesql @sqlString
							FETCH NEXT FROM jobsCursor INTO @jobId
						END

						CLOSE jobsCursor
						DEALLOCATE jobsCursor
					END

					ALTER DATABASE {QuotedDatabaseName} SET  SINGLE_USER WITH ROLLBACK IMMEDIATE

					USE [MASTER]
					DROP DATABASE {QuotedDatabaseName}
				END
				";

                    using (SqlCommand dropCommand = new SqlCommand(DropDatabaseScript, conn))
                    {
                        dropCommand.Parameters.AddWithValue("@DatabaseName", (object)DatabaseName ?? System.DBNull.Value);

                        try
                        {
                            try
                            {
                                conn.Open();
                                // The connection is always opened here, and the drop runs only
                                // when DropExistingDatabase is set; a failed Open also lands in
                                // the catch below.
                                if (DropExistingDatabase) dropCommand.ExecuteNonQuery();
                            }
                            catch (System.Exception ex)
                            {
                                // Errors whose message contains "The database does not exist" are
                                // ignored; any other error is logged and rethrown, then caught by
                                // the outer catch, which returns false.
                                if (!ex.Message.Contains("The database does not exist"))
                                {
                                    ZooModelsLogger.LogError("Error deleting the existing database", ex);
                                    throw new System.Exception("Error deleting the existing database", ex);

                                }

                            }

                            // This runs whether or not a drop happened; the DB_ID check makes
                            // CREATE a no-op for an existing database, and MULTI_USER reopens one
                            // left in single-user mode.
                            using (SqlCommand cmd = new SqlCommand($"IF DB_ID(@DatabaseName) IS NULL CREATE DATABASE {QuotedDatabaseName};"
                                + System.Environment.NewLine + $"ALTER DATABASE {QuotedDatabaseName} SET MULTI_USER", conn))
                            {
                                cmd.Parameters.AddWithValue("@DatabaseName", (object)DatabaseName ?? System.DBNull.Value);

                                cmd.ExecuteNonQuery();
                            }

                        }
                        catch (System.Exception ex)
                        {
                            // Failing here returns false before the create script is ever run.
                            System.Console.WriteLine("Deleting /Creating SQL Server database failed -  " + ex.ToString());
                            ZooModelsLogger.LogError("Deleting /Creating SQL Server database failed", ex);
                            return false;
                        }
                        finally
                        {
                            if (conn.State == System.Data.ConnectionState.Open)
                            {
                                conn.Close();
                            }
                        }
                    }
                }
            }


            // The script runs against the caller's ConnectionString as given, so its catalog
            // decides where the objects are created.
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                try
                {

                    conn.Open();
                    // The script is read from DatabaseScripts/Zoo.Models.sql under the
                    // application's base directory; a missing file throws and ends in a false
                    // return.
                    string Scripts = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DatabaseScripts", "Zoo.Models.sql"));

                    // GO is a batch separator for client tools, not T-SQL, so the text is split on
                    // lines holding only GO (any case, with optional spaces); Multiline lets ^ and
                    // $ match at each line, so "CREATE TABLE ...\nGO\nCREATE PROC ..." becomes two
                    // batches.
                    var sections = Regex.Split(Scripts, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    foreach (var section in sections)
                    {
                        // Empty pieces, such as the text after a final GO, are skipped.
                        if (!string.IsNullOrWhiteSpace(section.Trim()))
                        {
                            using (SqlCommand cmd = new SqlCommand(section, conn))
                            {

                                // Batches run in order on one connection with no transaction, so a
                                // failing batch stops the rest and returns false while earlier
                                // batches stay applied.
                                cmd.ExecuteNonQuery();

                            }
                        }
                    }

                    return true;
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("Running database create script failed -  " + ex.ToString());
                    ZooModelsLogger.LogError("Running database create script failed", ex);
                    return false;
                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
        }
    }
}
