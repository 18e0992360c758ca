/*
 * Applies the default max-range cap to library search parameters.
 */
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class MaxInstancedLibrarySearchParameterElements :
    MaxInstancedElementsRuleGeneric<IMotionLibrarySearchParameter>;
