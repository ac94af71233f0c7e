<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_11_05" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="11.05". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">11.05</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- Light values move to the new intensity scale. -->
  <xsl:template match="BaseNode[@*[local-name() = 'type'] = 'LightNode']/DirectionalIntensity | BaseNode[@*[local-name() = 'type'] = 'LightNode']/PositionalIntensity">
    <xsl:copy>
      <xsl:value-of select="ext:ConvertFloatValue(number(.))"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
