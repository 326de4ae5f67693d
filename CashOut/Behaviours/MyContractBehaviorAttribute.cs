/*
 * Hooks into WCF's dispatch setup. When the runtime applies contract behaviors, it walks the
 * contract's operations and applies an operation behavior to each matching dispatch operation. The
 * client side, binding parameters and validation are left unchanged.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CashOut.Behaviours
{
    /// <summary>
    /// Placed on the service contract, it gives every operation of the contract the
    /// MyOperationBehavior, so MyParameterInspector guards each call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class MyContractBehaviorAttribute : Attribute, IContractBehavior
    {
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            foreach (OperationDescription operation in contractDescription.Operations)
            {
                // The Contains check skips operations with no dispatch entry, since the name
                // indexer would otherwise throw KeyNotFoundException.
                if (dispatchRuntime.Operations.Contains(operation.Name))
                {
                    // A new behavior instance is made per operation, so no behavior object is
                    // shared between operations.
                    new MyOperationBehavior().ApplyDispatchBehavior(operation, dispatchRuntime.Operations[operation.Name]);
                }
            }
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }
}
