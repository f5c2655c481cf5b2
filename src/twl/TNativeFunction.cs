/*
 * Declares a callback signature that receives an Interpreter and returns nothing.
 */
namespace belvezo.twl
{
	public delegate void TNativeFunction(Interpreter interpreter);
}
