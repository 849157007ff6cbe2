/*
 * Runs the "trace" console command, which either starts a repeating job that prints a game
 * object's variable to the console or stops such jobs. To start one, Execute builds a Tracer,
 * gives its Trace method to the ThreadManager with an interval in milliseconds, and files the
 * Tracer under its thread number. On each run, Trace calls the shared GetCommand and writes
 * "reference = value". Stopping a job kills that thread number and removes its entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NothingEngine.Threading;

namespace NothingEngine.Console.Commands
{
  public class TraceCommand : ConsoleCommand
  {
    /// <summary>
    /// Maps each started thread number to its Tracer, so that "stop &lt;n&gt;" and "stop all" can
    /// find and kill it.
    /// </summary>
    Dictionary<Int32, Tracer> runningThreads = new Dictionary<Int32, Tracer>();
    GetCommand getCommand = new GetCommand();

    public TraceCommand()
        : base("trace")
    {

    }

    public override Object Execute(String args)
    {
      // Process Args
      String[] processedArgs = this.ParseArguments(args);

      if (processedArgs.Length == 0)
        return this.PrintUsage();

      // Handle Stopping the trace
      if (processedArgs[0].ToLower() == "stop")
      {
        // "stop" needs exactly one more token; anything else prints usage.
        if (processedArgs.Count() == 2)
        {
          if (processedArgs[1].ToLower() == "all")
          {
            foreach (Tracer currentTrace in this.runningThreads.Values)
            {
              currentTrace.StopThread();
            }
            this.runningThreads.Clear();
            return "All Threads Stopped";

          }
          else
          {
            // A non-numeric id makes Parse throw, and an id not in the map makes the indexer
            // throw.
            Int32 threadNumber = Int32.Parse(processedArgs[1]);
            this.runningThreads[threadNumber].StopThread();
            this.runningThreads.Remove(threadNumber);
            return "Thread Stopped";
          }
        }
        else
          return this.PrintUsage();
      }


      // Start the trace
      if (processedArgs.Count() == 2 && processedArgs[0] != "?")
      {
        Single timeBetween = Single.Parse(processedArgs[0]);

        // The thread number is ThreadCount read before AddThread, and it is also the key later
        // passed to KillThread.
        Tracer trace = new Tracer(processedArgs[1]
                                  , Component.GetService<ThreadManager>().ThreadCount
                                  , getCommand);

        // Seconds become milliseconds: 0.5 gives 500.
        Component.GetService<ThreadManager>().AddThread(trace.Trace, (Int32)(timeBetween * 1000), false);

        this.runningThreads.Add(trace.runningThread, trace);

        return "Trace Started: " + trace.runningThread;

      }
      
      // If all else fails, print usage

        return this.PrintUsage();
          
    }

    public String PrintUsage()
    {
      return "USAGE: STARTTRACE [stop <all/thread>] <value> <objectID>.<variable>\n" +
              "stop: all closes traces, a number closes that thread\n" +
              "value: floating point time in seconds between traces\n" +
              "objectID: objectID of game object to inspect\n" +
              "variable: . deleminated path to variable\n" +
              "example:STARTTRACE 1 test.field.variable";
    }

    public override String[] ParseArguments(String args)
    {
      // Splits on spaces and commas and drops the first token, the command name: "trace 0.5
      // test.field" gives ["0.5", "test.field"]. Repeated separators leave empty tokens that count
      // toward Length.
      String[] initialargs = args.Split(' ', ',');
       List<String> afterRemovingCommand = new List<String>();

      for (Int32 i = 1; i < initialargs.Count(); ++i)
      {
        afterRemovingCommand.Add(initialargs[i]);
      }

      return afterRemovingCommand.ToArray();
    }



  }

  public class Tracer
  {
    public String objectReference;
    public Int32 runningThread;
    private GetCommand getCommand;

    public Tracer(String reference, Int32 thread, GetCommand get)
    {
      this.objectReference = reference;
      this.runningThread = thread;
      this.getCommand = get;
    }

    public void Trace(GameTime gameTime)
    {
      // Prefixes the GetCommand's own name so the string reads like a typed command line.
      Object value = this.getCommand.Execute(this.getCommand.name + " " + this.objectReference);
      Component.GetService<ConsoleManager>().WriteLine(this.objectReference + " = " + (value == null ? "null" : value.ToString()));
    }

    public void StopThread()
    {
      Component.GetService<ThreadManager>().KillThread(runningThread);
    }
  }

  
}
