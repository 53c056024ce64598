/*
 * Provides Executor instances created through a static factory instead of a public constructor.
 */
using Tvsu.Service.Common.CommandExecutor;

namespace Tvsu.Service.Client.CommandExecutor
{
    public sealed class ClientExecutor : Executor
    {

        private ClientExecutor(string command)
            : base(command)
        {

        }

        public static Executor Instance(string command)
        {
            // Each call returns a new instance; none are cached or shared.
            return new ClientExecutor(command);
        }


    }
}
