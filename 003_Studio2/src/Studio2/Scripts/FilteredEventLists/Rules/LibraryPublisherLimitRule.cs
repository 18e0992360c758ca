/*
 * Applies the default max-range cap to publisher organizations.
 */
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;

namespace Studio2.Scripts.FilteredEventLists.Rules;

public class MaxInstancedLibraryPublisherElementsRule :
    MaxInstancedElementsRuleGeneric<RmpOrganization>;
