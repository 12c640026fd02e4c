/*
 * Holds process-wide state shared by the command, connection and parsing classes: the identified
 * unit, the last configuration read from or written to the unit, accumulated real-time values and
 * report norms. Apart from the ConnectedUnit setter, the accessors do no locking, so concurrent
 * access depends on callers such as BoCommands holding their own lock. CommandCompletedEventArgs
 * carries which command finished and whether it succeeded.
 */
using System;
using DomainEntities;
using System.Threading;
using ZalraNo.Model.Event;
using ZalraNo.Model;

namespace BoPQSmart
{
    public static class State
    {
        /// <summary>
        /// Set by BoConnection.Connect, and left null there whenever no unit is identified; read by
        /// Calibrate and ParseRealTimeData.
        /// </summary>
        private static PQSmartUnit connectedUnit;
        public static PQSmartUnit ConnectedUnit
        {
            get { return State.connectedUnit; }
            set
            { 
                State.connectedUnit = value;
                Monitor.Enter(AllValuesSinceConnection);
                if(AllValuesSinceConnection == null)
                {
                    AllValuesSinceConnection = new ValuesOverTime();
                }
                Monitor.Exit(AllValuesSinceConnection);
            }
        }

        /// <summary>
        /// Written by BoParsing.ParseConfiguration and serialised by SetConfiguration.
        /// </summary>
        private static ParameterCollection currentConfiguration;
        public static ParameterCollection CurrentConfiguration
        {
            get { return State.currentConfiguration; }
            set { State.currentConfiguration = value; }
        }


        private static ValuesOverTime allValuesSinceConnection = new ValuesOverTime();

        /// <summary>
        /// All realTimeData values since last connection
        /// </summary>
        public static ValuesOverTime AllValuesSinceConnection
        {
            get { return State.allValuesSinceConnection; }
            set { State.allValuesSinceConnection = value; }
        }

        private static ReportNormsCollection reportNorms = new ReportNormsCollection();

        public static ReportNormsCollection ReportNorms
        {
            get { return State.reportNorms; }
            set { State.reportNorms = value; }
        }

    }

    public class CommandCompletedEventArgs : EventArgs
    {

        /// <summary>
        /// BoCommands raises this only with success set to true.
        /// </summary>
        public CommandCompletedEventArgs(Command command, bool success)
        {
            this.completedCommand = command;
            this.succeeded = success;
        }

        private Command completedCommand;
        public Command CompletedCommand
        {
            get { return completedCommand; }
        }

        private bool succeeded;
        public bool Succeeded
        {
            get { return succeeded; }
        }

        /// <summary>
        /// Lists only the two commands that raise CommandCompleted.
        /// </summary>
        public enum Command
        {
            SET_CONFIGURATION,
            SYNCHRONIZE_TIME
        }
    }

}
