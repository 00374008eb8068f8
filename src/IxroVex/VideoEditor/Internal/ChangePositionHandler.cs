/*
 * Handles the mouse in position-changing mode. Hovering previews a thumbnail and a tentative
 * position. A press followed by detected movement pans the view. A release without movement moves
 * the current position and seeks the player.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace IxroVex.VideoEditor.Internal
{
    internal class ChangePositionHandler : MouseModeHandler
    {
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private bool canMove;
        public ChangePositionHandler(VideoEditorBusinessLogic businessLogic)
            : base(businessLogic)
        {
        }

        /// <summary>
        /// Frame snapping applies only while the button is up, so hover previews land on frame
        /// times and drags do not.
        /// </summary>
        public override bool SnapToFrame => !isMouseDown;

        protected override void OnMouseMove(double time)
        {
            var vm = Vm;

            // Ignore mouse moves on playing time
            if (vm.IsPlaying)
            {
                return;
            }

            if (isMouseDown)
            {
                // Once movement is seen during a press, the gesture counts as a pan;
                // OnMouseMoveDelta and OnMouseUp both read canMove.
                if (IsMovementDetected(time))
                {
                    this.canMove = true;
                }
                return;
            }

            // When close to an end point, snap to the point
            var positions = vm.Separators.ToList();
            positions.Add(vm.CurrentPosition);
            // A point is close when it is 5 px or less away on screen. At 100 px per second,
            // hovering 0.03 s from a separator is 3 px away, so TempPosition becomes -1. A time of
            // -1 also clears it.
            if (positions.All(p => Math.Abs(time - p) * vm.PixelsPerSecond > 5) &&
                time != -1)
            {
                // If no close end points, preview main thumbnail at time
                vm.TempPosition = time;
            }
            else
            {
                vm.TempPosition = -1;
            }

            if (time != -1)
            {
                vm.MainThumbnailPosition = time;
            }
            else
            {
                vm.MainThumbnailPosition = Vm.CurrentPosition;
            }
        }
        protected override void OnMouseMoveDelta(double delta, double totalDelta)
        {
            if (this.canMove)
            {
                // The offset passed is the negated total delta since the press, and it is applied
                // only after movement was detected.
                Vm.Offset(-totalDelta);
            }
        }
        protected override void OnMouseUp(double time)
        {
            this.initialTime = -1;

            // Disable move
            if (this.canMove)
            {
                this.canMove = false;
                return;
            }

            // Move to position
            if(!Vm.IsPlaying && Vm.TempPosition != -1)
            {
                Vm.CurrentPosition = Vm.TempPosition;
                Vm.TempPosition = -1;
            }

            // The player seeks to the released time even when TempPosition was -1 because the
            // pointer was near a snap point.
            BusinessLogic.ChangePosition(time);
        }
    }
}
