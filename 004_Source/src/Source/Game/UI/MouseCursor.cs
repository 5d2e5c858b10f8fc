/*
 * Resets the cursor through a coroutine: it frees the lock state, waits two frames, then confines
 * the cursor to the window.
 */
using SYBEVAN;
using System.Collections;
using SYBEVAN.DependencyInjection;
using UnityEngine;

namespace Source.Game.UI
{
    public class MouseCursor
    {
        private ICoroutine _coroutineService;
        private SYBEVANCoroutine _resetCursorRoutine;

        private uint SPI_SETMOUSESPEED = 0x0071;
        private uint SPI_GETMOUSESPEED = 0x0070;

        public MouseCursor(ICoroutine coroutineService)
        {
            _coroutineService = coroutineService;
        }

        public void ResetMouseCursor()
        {
            // Stops any reset still in progress, so two resets never interleave their lock-state
            // changes.
            if (_resetCursorRoutine != null && _resetCursorRoutine.IsRunning)
            {
                _resetCursorRoutine.Stop();
            }

            _resetCursorRoutine = _coroutineService.SYBEVANStartCoroutine(ResetCursorRoutine());
        }

        private IEnumerator ResetCursorRoutine()
        {
            Cursor.lockState = CursorLockMode.None;

            yield return null;
            yield return null;

            Cursor.lockState = CursorLockMode.Confined;
        }

        public uint GetMouseSpeed()
        {
            return 0;
        }

        public void SetMouseSpeed(uint mouseSpeed)
        {
        }
    }
}
