// Where a GUI rect sits against the world point McTools projects: above it (rect bottom on the
// point), below it (rect top on the point) or centred on it.
public enum AnchorPosition {
	Above,
	Below,
	Center,
}
