/*
 * Owns a Ninject kernel built from a module and lets callers replace it. Each rebuild disposes the
 * old kernel before creating a new StandardKernel, so code holding the old Kernel reference must
 * read the property again.
 */
using Ninject;
using Ninject.Modules;
using System;

namespace VeltaTra.App.DependencyInjection.Controllers
{
    public class NinjectController : IDisposable
    {
        public IKernel Kernel { get; private set; }
        /// <summary>
        /// Kept so that ResetModule can rebuild from the same module, and so that Dispose can
        /// release it.
        /// </summary>
        private readonly NinjectModule Module;

        public NinjectController(NinjectModule modul)
        {
            Module = modul;
            ResetModule();
        }

        /// <summary>
        /// Builds a new kernel from the original module; the previous kernel is disposed.
        /// </summary>
        public void ResetModule()
        {
            Kernel?.Dispose();
            Kernel = new StandardKernel(Module);
        }

        /// <summary>
        /// Builds the kernel from a different module but keeps the stored one, so a later
        /// ResetModule goes back to the constructor's module.
        /// </summary>
        public void SetModule(NinjectModule ninjectModule)
        {
            Kernel?.Dispose();
            Kernel = new StandardKernel(ninjectModule);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Kernel?.Dispose();
                Module?.Dispose();
            }

            return;
        }

        ~NinjectController()
        {
            Dispose(false);
        }
    }
}
