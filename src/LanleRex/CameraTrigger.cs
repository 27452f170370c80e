/*
 * On enter, moves the camera to a marker transform's position, then calls SetEnabled(false) on
 * itself.
 */
using UnityEngine;

namespace LanleRex
{
    public class CameraTrigger : TriggerBase
    {
        public Camera Cam;

        public Transform Position;

        public override void OnEnter()
        {
            Cam.transform.position = Position.position;

            SetEnabled(false);
        }

        public override void OnExit()
        {

        }
    }
}
