// Old home of the attack types, still imported by attack data files
public static class MagicAttack
{
}
