<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_11_06" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="11.06". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">11.06</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- Takes back the 4 pi division of the 11.05 step from the light intensities. -->
  <xsl:template match="BaseNode[@*[local-name() = 'type'] = 'LightNode']/DirectionalIntensity | BaseNode[@*[local-name() = 'type'] = 'LightNode']/PositionalIntensity">
    <xsl:copy>
      <xsl:value-of select="ext:PatchMessedUpFloatValue(number(.))"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
