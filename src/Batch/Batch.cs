/*
 * Runs one numbered batch task chosen from the command line and records its outcome in a BatchLog.
 * Callers build the task list with AddTask, whose anonymous objects Init reads back through
 * dynamic as name, action and number. They then pass the arguments to Init, which picks the task
 * by its position in the list, times it, catches its exceptions and writes the log.
 * GetCommandValue, GetDirectoryFiles and Try are helpers for task bodies: they read an argument's
 * value, list files oldest first, and log an exception without stopping the task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Entities;
using kernel;
using kernel.Enums;
using SeedworkInfrastructure.Lucca;

namespace Business.Batch
{
    public class Batch
    {
        /// <summary>
        /// Shows help when /help is present, then still goes on to run the task given by /i:n, if
        /// any. The return value is true on every path, because any exception outside the task
        /// itself is caught and passed to BusinessElmah.Log.
        /// </summary>
        public static bool Init<T>(string name, List<string> command, List<object> tasks)
        {
            try
            {
                Console.Clear();

                #region HELP -> if need help
                if (command.Contains("/help"))
                {
                    Console.WriteLine("\n" + name + ".exe\n");
                    Console.WriteLine("/debug : display information on console");
                    Console.WriteLine("/log:n : specify log level (100: everything, 75: warning, 50: error, 0: Off)");
                    Console.WriteLine("/help : affiche l'aide en ligne");
                    Console.WriteLine("\nexemple : " + name + ".exe /i:1 /log:75\n");

                    // Each entry is read through dynamic, so it must carry name and number
                    // properties like the objects AddTask builds; a null entry prints blanks
                    // because of the null-conditional access.
                    foreach (dynamic task in tasks)
                    {
                        string format = "task {0} named {1} /i:{2}";
                        Console.WriteLine(string.Format(format, task?.number?.ToString(), task?.name?.ToString(), task?.number?.ToString()));
                    }
                }
                #endregion

                // Takes the text after the first colon of the first argument containing /log:;
                // when there is none or it is not a number, TryParse leaves logQualite at 0.
                var readLogLevel = command.Where(x => x.Contains("/log:")).FirstOrDefault()?.Split(':')[1];
                int logQualite;
                int.TryParse(readLogLevel, out logQualite);

                // Appel de la tâche
                var index = command.Where(x => x.Contains("/i:")).FirstOrDefault();
                // Without an /i: argument no task runs and only the closing message is printed.
                if (!string.IsNullOrEmpty(index))
                {
                    int number;
                    // A value that does not parse gives 0, which falls outside the range and leads
                    // to the not-found message, so /i:abc prints task 0.
                    int.TryParse(index.Split(':')[1], out number);
                    // The number is a 1-based position in the list, not the task's own number
                    // property: with three tasks, /i:2 runs tasks[1].
                    if (number > 0 && number <= tasks.Count())
                    {
                        dynamic task = tasks[number - 1];
                        Func<BatchLog, BatchLog> taskMethod = task?.action;

                        // An entry whose action is null is skipped without any output or log.
                        if (taskMethod != null)
                        {
                            // The debug flag is read from the process's own arguments, not from
                            // the command list passed in.
                            BatchLog log = new BatchLog(name + " - " + task?.name, name + "_" + task?.name, System.Environment.GetCommandLineArgs().ToList().Contains("/debug"));
                            log.Append(string.Format("Start {0} at {1}", task?.name?.ToString(), DateTime.Now.ToString()), LogLevel.Info);

                            Stopwatch stopWatch = new Stopwatch();
                            stopWatch.Start();
                            bool IsCompleted = false;
                            try
                            {
                                // The task's return value is not used; its output goes into the
                                // log it is given.
                                taskMethod(log); // Appel de la task passée en param
                                IsCompleted = true;
                            }
                            catch (Exception ex)
                            {
                                // A task exception becomes an error entry on the log instead of
                                // escaping, so the timing entries and the final write still
                                // happen.
                                log.SetAsError();
                                log.CatchPrepend(ex);
                                // Log Supplémentaire
                                log.Prepend("BATCH NOT COMPLETED !!! " + DateTime.Now.ToString(), LogLevel.Error);
                            }
                            stopWatch.Stop();
                            log.Prepend(string.Format("Time elapsed {0}", stopWatch.Elapsed), IsCompleted ? LogLevel.Info : LogLevel.Error);
                            // Runs of two seconds or less also get a warning, for example an
                            // elapsed time of 00:00:01.5.
                            if (stopWatch.Elapsed.TotalSeconds <= 2)
                            {
                                log.Prepend(string.Format("Care batch was too short {0}", stopWatch.Elapsed), LogLevel.Warning);
                            }
                            log.Append(string.Format("End {0} at {1}", task?.name?.ToString(), DateTime.Now.ToString()), LogLevel.Info);
                            // The log is written once, after the start, end, timing and any error
                            // entries have been added.
                            log.Write();
                        }
                    }
                    else
                    {
                        Console.WriteLine(string.Format("cannot find this task {0}", number));
                    }
                }
                Console.WriteLine("\nEnd...");
            }
            catch (Exception ex)
            {
                BusinessElmah.Log(ex);
            }

            return true;
        }

        /// <summary>
        /// Add tasks to define
        /// </summary>
        /// <param name="methodName">method name use by -help and loginfo</param>
        /// <param name="method">the associated method you create</param>
        /// <param name="taskNumber">task number identifier /i:X</param>
        /// <returns></returns>
        public static Object AddTask(string methodName, Func<BatchLog, BatchLog> method, int taskNumber)
        {
            // The property names must stay name, action and number, since Init reads them by name
            // through dynamic.
            return new { name = methodName, action = method, number = taskNumber };
        }

        /// <summary>
        /// return the command value
        /// </summary>
        /// <param name="commands">command param collection</param>
        /// <param name="commandName">command name (ex : /i:10) you must pass i</param>
        /// <returns>value 10 in the example commented</returns>
        public static string GetCommandValue(List<string> commands, string commandName)
        {
            string returnValue = string.Empty;
            // Matching ignores case and looks anywhere in the argument, so for commandName i both
            // /i:10 and /I:10 match.
            var command = commands.Where(x => x.ToLower().Contains("/" + commandName.ToLower() + ":"));
            if (!string.IsNullOrWhiteSpace(command.FirstOrDefault()) && !string.IsNullOrWhiteSpace(command.FirstOrDefault())
                && command.FirstOrDefault().Contains(":"))
            {
                // Only the part between the first and second colon is returned, so /path:C:\x
                // gives C; when nothing matches, the empty string is returned.
                return command.FirstOrDefault()?.Split(':')[1];
            }
            return returnValue;
        }

        /// <summary>
        /// return files contain in a repository with a pattern
        /// sorted by last write file date
        /// </summary>
        /// <param name="repository">the folder</param>
        /// <param name="pattern">pattern in extension</param>
        /// <returns>only filenames path</returns>
        public static IEnumerable<string> GetDirectoryFiles(string repository, string pattern)
        {
            // Files come back oldest first by last write time, as full paths.
            return BusinessFiles.GetDirectoryFiles(repository, pattern).Select(x => new FileInfo(x)).OrderBy(x => x.LastWriteTime).Select(x => x.FullName);
        }

        /// <summary>
        /// wrapper try catch for batch log auto catch
        /// </summary>
        /// <param name="log">the BatchLog</param>
        /// <param name="method">the method to execute</param>
        public static void Try(BatchLog log, Action method)
        {
            try
            {
                method();
            }
            catch (Exception ex)
            {
                // The exception goes to log.Catch and is not rethrown, so the caller carries on
                // after the action.
                log.Catch(ex);
            }
        }
    }
}
