/*
 * Base for boot hooks whose defaults do nothing; returning true from HandleEarlyExit means the
 * extension no longer holds back an early exit.
 */
using UnityEngine;

namespace Discord
{
    public class BootExtension : ExtendedMonoBehaviour
    {
        public virtual void AddSystems(BootLoaderMonoBehaviour boot) { }
        public virtual void PreBoot() { }
        public virtual void Boot() { }
        public virtual bool HandleEarlyExit() { return true; }
    }
}
