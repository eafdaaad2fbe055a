/*
 * Lists the two script languages a script can be written in.
 */
namespace Script;

public enum ScriptLang
{
    Lens,
    JavaScript
}
