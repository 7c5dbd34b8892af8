using System;
using UnityEngine;

namespace SteamBoatMod
{
    /// <summary>
    /// Drives the boat on coal, since its zero sail force leaves the wind no part in it. The coal
    /// lives only in this component; nothing asks for it to be synced or saved.
    /// </summary>
    public class SteamEngine : MonoBehaviour
    {
        // The push at Full. Half pushes and burns at half of it.
        public float m_force = 500f;
        // How long one coal lasts at Full.
        public float m_secondsPerCoal = 10f;
        public float m_coal;

        private Ship m_ship;
        private Rigidbody m_body;

        private void Awake()
        {
            m_ship = GetComponent<Ship>();
            m_body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (m_ship == null || m_body == null || m_coal <= 0f)
                return;

            // Stop, Back and Slow stay the ship's own: steering and paddling need no steam.
            Ship.Speed speed = m_ship.GetSpeedSetting();
            if (speed != Ship.Speed.Half && speed != Ship.Speed.Full)
                return;

            float rate = speed == Ship.Speed.Full ? 1f : 0.5f;
            float burn = rate * Time.fixedDeltaTime / m_secondsPerCoal;
            // The last of the coal pushes only for the part of the step that it lasts.
            float share = Math.Min(1f, m_coal / burn);
            m_body.AddForce(transform.forward * (m_force * rate * share));
            m_coal = Math.Max(0f, m_coal - burn);
        }
    }
}
