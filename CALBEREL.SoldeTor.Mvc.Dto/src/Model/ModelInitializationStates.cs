/*
 * Flag bits for loaded data. BeginInit and Init both equal 7, which means all three load bits are
 * set.
 */
using System;

namespace CALBEREL.SoldeTor.Mvc.Dto.Model
{
    [Flags]
    public enum ModelInitializationStates
    {
        Unknown = 0,
        
        ContactsLoaded = 1,
        JournalItemsLoaded = 2,
        PatternsLoaded = 4,
        BeginInit = ContactsLoaded | JournalItemsLoaded | PatternsLoaded,
        Init = BeginInit,
    }
}
