/*
 * Declares the four license tiers: Free, Trial, Pro and Site.
 */
namespace Privilix.Licensing;

public enum Edition { Free, Trial, Pro, Site }
