/*
 * Starts, checks and stops the Windows service named SerwisFiskalizacji. Each public method looks
 * the service up by comparing names case-insensitively across all installed services, and keeps
 * the last match. If no service matches, starting and stopping do nothing and the status check
 * returns false. Start and Stop are only issued; no method waits for the service to reach Running
 * or Stopped, so a status read right after a call may still show a pending state.
 */
using System;
using System.ServiceProcess;

namespace Fiskalizacja.WykrywaczUrzadzen.LogikaBiznesowa
{
    public class SterowanieSerwisem
    {
        public static void F_wlaczSerwisFiskalizacji()
        {
         
            ServiceController sc = null;

            ServiceController[] scs = ServiceController.GetServices();
            foreach (ServiceController tmp_sc in scs)
            {

                // Both names are lowercased, so the match ignores case; if several services match,
                // the last one in the array is used.
                if (tmp_sc.ServiceName.ToLower() == m_nazwaSerwisuFiskalizacji.ToLower())
                {
                    sc = tmp_sc;
                }
            }

            if (sc != null)
            {
                using (sc)
                {
                    // Start is only called from a stopped or stopping state; Start on a running
                    // or still stopping service would throw, so a stopping one is waited for first.
                    if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.StopPending)
                    {
                       if (sc.Status == ServiceControllerStatus.StopPending)
                           sc.WaitForStatus(ServiceControllerStatus.Stopped);
                       // Returns as soon as the start request is sent; the service may still be
                       // StartPending.
                       sc.Start();
                    }
                }
            }


        }

        /// <summary>
        /// Returns false if no service matches, or if it is Stopped or StopPending; any other
        /// state, including StartPending or Paused, counts as running.
        /// </summary>
        public static bool F_czySerwisFiskalizacjiWlaczony()
        {

            ServiceController sc = null;

            ServiceController[] scs = ServiceController.GetServices();
            foreach (ServiceController tmp_sc in scs)
            {

                if (tmp_sc.ServiceName.ToLower() == m_nazwaSerwisuFiskalizacji.ToLower())
                {
                    sc = tmp_sc;
                }
            }

            if (sc != null)
            {
                using (sc)
                {
                    if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.StopPending)
                    {
                       return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;

        }



        public static void F_wylaczSerwisFiskalizacji()
        {

            ServiceController sc = null;

            ServiceController[] scs = ServiceController.GetServices();
            foreach (ServiceController tmp_sc in scs)
            {

                if (tmp_sc.ServiceName.ToLower() == m_nazwaSerwisuFiskalizacji.ToLower())
                {
                    sc = tmp_sc;
                }
            }

            if (sc != null)
            {
                using (sc)
                {
                    // Stop is sent only to a service that is not already stopped or stopping, and
                    // the method does not wait for it to finish.
                    if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending)
                    {
                        sc.Stop();
                    }
                }
            }


        }

        private void welvazaButton1_Click(object sender, EventArgs e)
        {
            F_wlaczSerwisFiskalizacji();
        }

        private void welvazaButton4_Click(object sender, EventArgs e)
        {
            F_wylaczSerwisFiskalizacji();
        }


        /// <summary>
        /// Service name used by all three lookups; it is compared case-insensitively.
        /// </summary>
        private static string m_nazwaSerwisuFiskalizacji = "SerwisFiskalizacji";
  
    }
}
