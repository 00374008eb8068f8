/*
 * Gives static entry points for the player buttons (play, stop, pause, next, previous) that
 * forward to the shared item business logic. It also offers CanExecute checks read from the
 * business logic's data models. A shared flag makes each command drop any other command that
 * arrives while one is still running, such as one raised from inside the business-logic call. The
 * flag is cleared in finally, so an exception does not block later commands. ExecutePlayerCommand
 * maps the enum to the same methods.
 */
using System;

namespace IxroVex
{
    public class PlayerControlCommands
    {
        // command handling in progress flag
        private static Boolean commandHandlingInProgress = false;

        // item business logic class
        private static ItemDisplayAndPlayerBusinessLogic BusinessLogic = ItemDisplayAndPlayerBusinessLogic.Instance;

        public enum PlayerControlCommand
        {
            PlayerControlCommand_Play,
            PlayerControlCommand_Stop,
            PlayerControlCommand_Pause,
            PlayerControlCommand_Next,
            PlayerControlCommand_Previous
        };

        public static void Play()
        {
            // check for command execution in progress ... ignore command
            if (commandHandlingInProgress) return;

            commandHandlingInProgress = true;
            try
            {
                BusinessLogic.Play();
            }
            finally
            {
                // Cleared even when Play throws; otherwise every later command would be ignored.
                commandHandlingInProgress = false;
            }
        }

        public static bool CanExecutePlay()
        {
            // Reads the displayed item, whereas the stop and pause checks read the current player
            // model.
            return BusinessLogic.DisplayItem_DataModel.CurrentDisplayItem.CanStartPlay;
        }

        public static void Stop()
        {
            // check for command execution in progress ... ignore command
            if (commandHandlingInProgress) return;

            commandHandlingInProgress = true;
            try
            {
                BusinessLogic.Stop();
            }
            finally
            {
                commandHandlingInProgress = false;
            }
        }

        public static bool CanExecuteStop()
        {
            // Stop is allowed according to the player model of the item that is playing, not the
            // displayed one.
            return BusinessLogic.PlayingItem_DataModel.CurrentPlayerDataModel.IsStopAllowed;
        }

        public static void Pause()
        {
            // check for command execution in progress ... ignore command
            if (commandHandlingInProgress) return;

            commandHandlingInProgress = true;
            try
            {
                BusinessLogic.Pause();
            }
            finally
            {
                commandHandlingInProgress = false;
            }
        }

        public static bool CanExecutePause()
        {
            return BusinessLogic.PlayingItem_DataModel.CurrentPlayerDataModel.IsPauseAllowed;
        }

        /// <summary>
        /// Next has no matching CanExecute check here, so callers get no enable state for it from
        /// this class.
        /// </summary>
        public static void Next()
        {
            // check for command execution in progress ... ignore command
            if (commandHandlingInProgress) return;

            commandHandlingInProgress = true;
            try
            {
                BusinessLogic.Next();
            }
            finally
            {
                commandHandlingInProgress = false;
            }
        }

        public static void Previous()
        {
            // check for command execution in progress ... ignore command
            if (commandHandlingInProgress) return;

            commandHandlingInProgress = true;
            try
            {
                BusinessLogic.Previous();
            }
            finally
            {
                commandHandlingInProgress = false;
            }
        }

        public static void ExecutePlayerCommand(PlayerControlCommand playerCommand)
        {
            // Values outside the five members match no case and do nothing.
            switch (playerCommand)
            {
                case PlayerControlCommand.PlayerControlCommand_Play:
                    PlayerControlCommands.Play();
                    break;

                case PlayerControlCommand.PlayerControlCommand_Stop:
                    PlayerControlCommands.Stop();
                    break;

                case PlayerControlCommand.PlayerControlCommand_Pause:
                    PlayerControlCommands.Pause();
                    break;

                case PlayerControlCommand.PlayerControlCommand_Next:
                    PlayerControlCommands.Next();
                    break;

                case PlayerControlCommand.PlayerControlCommand_Previous:
                    PlayerControlCommands.Previous();
                    break;
            }
        }
    }
}
