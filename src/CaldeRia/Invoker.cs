/*
 * Parameterless void delegate for passing any no-argument call to be invoked later.
 */
namespace CaldeRia
{
    internal delegate void Invoker();
}
